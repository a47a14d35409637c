// Stand-in for Instagram itself: the seed (users with passwords, places, posts, stories, collections,
// seed.json embedded) plus the in-memory state of the run (signed-in user, likes, collections).
#pragma warning disable CS0649
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Datacollector.Insta.DataSource.Utils;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.Base;
using Instagram.Api.Private.Client.Comments;
using Instagram.Api.Private.Client.TimeLine;
using Newtonsoft.Json;
using Location = Instagram.Api.Private.Client.Locations.Items.Location;

namespace Instagram.Api.Private
{
    internal class SeedUser
    {
        public long Pk;
        public string Username, Password, FullName, Bio, Url, Pic;
        public long Followers, Following;
    }

    internal class SeedPlace
    {
        public long Pk;
        public string Name, Address, City, Tags;
        public double Lat, Lng;
    }

    internal class SeedPost
    {
        public long Pk, User, Likes, Comments;
        public long? Place;
        public List<string> Img;
        public string Video, Caption;
        public double? Dur;
    }

    internal class SeedStory
    {
        public long User;
        public List<SeedPost> Items;
    }

    internal class SeedCollection
    {
        public string Id, Name;
        public long User;
        public List<long> Posts;
    }

    internal class Seed
    {
        public List<SeedUser> Users;
        public List<SeedPlace> Places;
        public List<SeedPost> Posts;
        public List<SeedStory> Stories;
        public List<SeedCollection> Collections;
    }

    internal static class Store
    {
        internal static readonly object Gate = new object();
        internal static readonly Seed Data = Load();
        internal static SeedUser Current;
        static readonly Dictionary<long, HashSet<long>> likers = new Dictionary<long, HashSet<long>>();
        /// <summary>
        /// Every built post gets this as both its original width and height, whatever its image;
        /// Instagram reports each post's own dimensions.
        /// </summary>
        const int Size = 300;

        static Seed Load()
        {
            using (var stream = typeof(Store).Assembly.GetManifestResourceStream("seed.json"))
            using (var reader = new StreamReader(stream))
            {
                var seed = JsonConvert.DeserializeObject<Seed>(reader.ReadToEnd());
                foreach (var story in seed.Stories)
                    story.Items.ForEach(a => a.User = story.User);
                return seed;
            }
        }

        internal static SeedUser Me => Current ?? throw new InvalidOperationException("Not signed in to Instagram");

        internal static SeedUser UserById(long pk) => Data.Users.FirstOrDefault(a => a.Pk == pk);

        internal static SeedPost PostById(string id) =>
            long.TryParse(id, out var pk) ? Data.Posts.FirstOrDefault(a => a.Pk == pk) : null;

        internal static IEnumerable<string> Tags(SeedPost post) =>
            Regex.Matches(post.Caption ?? "", @"#(\w+)").Select(a => a.Groups[1].Value.ToLowerInvariant()).Distinct();

        internal static bool Like(SeedPost post)
        {
            if (!likers.TryGetValue(post.Pk, out var set)) likers[post.Pk] = set = new HashSet<long>();
            return set.Add(Me.Pk);
        }

        internal static User ToUser(SeedUser u) => new User
        {
            Pk = u.Pk,
            Username = u.Username,
            FullName = u.FullName,
            Biography = u.Bio,
            ExternalUrl = u.Url,
            ProfilePicUrl = MediaUrl.For(u.Pic),
            FollowerCount = u.Followers,
            FollowingCount = u.Following,
            MediaCount = Data.Posts.Count(a => a.User == u.Pk)
        };

        internal static Location ToLocation(SeedPlace p) => p == null ? null : new Location
        {
            Pk = p.Pk, Address = p.Address, Lat = p.Lat, Lng = p.Lng
        };

        /// <summary>
        /// Only one candidate per image, whereas Instagram lists the same picture at several sizes.
        /// </summary>
        static ImageVersions2 Image(string file) => new ImageVersions2
        {
            Candidates = new List<Candidate> { new Candidate { Url = MediaUrl.For(file) } }
        };

        static List<VideoVersion> Video(string file) => file == null ? null :
            new List<VideoVersion> { new VideoVersion { Url = MediaUrl.For(file) } };

        // A fresh object each call: the app rewrites captions in place.
        internal static MediaOrAd Build(SeedPost p)
        {
            likers.TryGetValue(p.Pk, out var set);
            // Code is just "TR" plus the pk, unlike an Instagram shortcode, which encodes the
            // media id; a video with no Dur gets a fixed duration of 10.
            var media = new MediaOrAd
            {
                Id = p.Pk + "_" + p.User,
                Pk = p.Pk,
                Code = "TR" + p.Pk,
                User = ToUser(UserById(p.User)),
                Caption = p.Caption == null ? null : new Caption { Text = p.Caption },
                Location = ToLocation(Data.Places.FirstOrDefault(a => a.Pk == p.Place)),
                LikeCount = p.Likes + (set?.Count ?? 0),
                CommentCount = p.Comments,
                OriginalWidth = Size,
                OriginalHeight = Size,
                ImageVersions2 = Image(p.Img[0]),
                VideoVersions = Video(p.Video),
                VideoDuration = p.Video == null ? null : p.Dur ?? 10
            };
            // Carousel items here carry only an image, so a post with several images never has
            // video, while Instagram carousels can mix photos and videos.
            if (p.Img.Count > 1)
                media.CarouselMedia = p.Img.Select(img => new CarouselItem { ImageVersions2 = Image(img) }).ToList();
            return media;
        }
    }
}

namespace Datacollector.Insta.DataSource.Utils
{
    internal static class MediaUrl
    {
        // Read on every call: tests set TELRARO_SERVER after start.
        internal static Uri For(string file)
        {
            var server = Environment.GetEnvironmentVariable("TELRARO_SERVER");
            if (string.IsNullOrWhiteSpace(server)) server = "http://app.example";
            return new Uri(server.TrimEnd('/') + "/images/insta/" + file);
        }
    }
}
