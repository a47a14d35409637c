// Stand-in for the Datacollector.Insta engine (the app's client of Instagram's private API): every call
// answers from Store as the user signed in last (sign-in is global to all engines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Instagram.Api.Private;
using Instagram.Api.Private.Client.AccountClient;
using Instagram.Api.Private.Client.Collections;
using Instagram.Api.Private.Client.Collections.Posts;
using Instagram.Api.Private.Client.Foundation;
using Instagram.Api.Private.Client.Locations;
using Instagram.Api.Private.Client.Posts;
using Instagram.Api.Private.Client.Search;
using Instagram.Api.Private.Client.TimeLine;
using Instagram.Api.Private.Client.TimeLine.UserStories;
using Instagram.Api.Private.Client.Users;
using CollectionItem = Instagram.Api.Private.Client.Collections.Item;
using Hashtag = Instagram.Api.Private.Client.Search.Hashtag;
using Place = Instagram.Api.Private.Client.Locations.Item;
using SearchList = Instagram.Api.Private.Client.Collections.List.List;
using Stories = Instagram.Api.Private.Client.TimeLine.UserStories.Stories;
using UserReel = Instagram.Api.Private.Client.TimeLine.UserStories.User.Stories;

namespace Datacollector.Insta
{
    public interface IEngine
    {
        void SetGlobalAuth(string username, string password);
        string GetMyUserId();
        Task<TagFeed> SearchHashTags(string hashtag, string maxId);
        Task<SearchResult> SearchUsers(string query);
        Task<SearchResponse> Search(string query);
        Task<UserPostsModel> GetUserImages(long userId, string maxId);
        Task<UserInfoResponse> GetByUserId(string userId);
        Task<FLocation> SearchLocations(string query, string lat, string lng);
        Task<LocationFeed> GetLocation(string locationId, string maxId = "");
        Task<Stories> GetStoriesFeed();
        Task<UserReel> GetStoriesFeed(string userId);
        Task<SavedCollectionsRespons> GetUserCollections();
        Task<SavedCollectionPostsRespons> GetCollectionPosts(string collectionId);
        Task<bool> Like(string mediaId);
        Task<CollectionItem> CreateCollection(string name, string mediaId);
        Task<bool> AddToCollection(string collectionId, string mediaId);
    }

    public class Engine : IEngine
    {
        const int PageSize = 6;

        // A wrong password throws LoginFailed and keeps the earlier sign-in.
        public void SetGlobalAuth(string username, string password)
        {
            lock (Store.Gate)
            {
                var user = Store.Data.Users.FirstOrDefault(a => string.Equals(a.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (user == null || password == null || user.Password != password)
                    throw new Instagram.Api.Private.Exceptions.LoginFailed("The username or password is wrong");
                Store.Current = user;
            }
        }

        public string GetMyUserId()
        {
            lock (Store.Gate) return Store.Me.Pk.ToString();
        }

        static Task<T> Run<T>(Func<T> answer) => Task.Run(() =>
        {
            lock (Store.Gate)
            {
                _ = Store.Me;
                return answer();
            }
        });

        // Newest first; maxId "" or null = first page, a post pk = the posts older than it; the last page has no NextMaxId.
        static T Page<T>(IEnumerable<SeedPost> posts, string maxId) where T : MediaPage, new()
        {
            var page = new T();
            var sorted = posts.OrderByDescending(a => a.Pk).AsEnumerable();
            if (!string.IsNullOrWhiteSpace(maxId))
            {
                var max = long.Parse(maxId.Trim());
                sorted = sorted.Where(a => a.Pk < max);
            }
            var list = sorted.Take(PageSize + 1).ToList();
            page.Items = list.Take(PageSize).Select(Store.Build).ToList();
            page.NextMaxId = list.Count > PageSize ? page.Items.Last().Pk.ToString() : null;
            return page;
        }

        public Task<TagFeed> SearchHashTags(string hashtag, string maxId)
        {
            var tag = (hashtag ?? "").Replace("#", "").Trim().ToLowerInvariant();
            return Run(() => Page<TagFeed>(Store.Data.Posts.Where(a => Store.Tags(a).Contains(tag)), maxId));
        }

        public Task<SearchResult> SearchUsers(string query)
        {
            var q = (query ?? "").Trim();
            return Run(() => new SearchResult
            {
                users = q.Length == 0 ? new List<SearchUser>() : Store.Data.Users
                    .Where(a => Contains(a.Username, q) || Contains(a.FullName, q))
                    .OrderBy(a => !string.Equals(a.Username, q, StringComparison.OrdinalIgnoreCase)).ThenBy(a => a.Username)
                    .Select(a => new SearchUser { pk = a.Pk, username = a.Username }).ToList()
            });
        }

        // Hashtags of the posts' captions that hold the word, most used first.
        public Task<SearchResponse> Search(string query)
        {
            var q = (query ?? "").Replace("#", "").Trim().ToLowerInvariant();
            return Run(() => new SearchResponse
            {
                List = q.Length == 0 ? new List<SearchList>() : Store.Data.Posts.SelectMany(Store.Tags)
                    .Where(a => a.Contains(q)).GroupBy(a => a)
                    .OrderByDescending(a => a.Count()).ThenBy(a => a.Key)
                    .Select(a => new SearchList { Hashtag = new Hashtag { Name = a.Key } })
                    .ToList()
            });
        }

        public Task<UserPostsModel> GetUserImages(long userId, string maxId) =>
            Run(() => Page<UserPostsModel>(Store.Data.Posts.Where(a => a.User == userId), maxId));

        public Task<UserInfoResponse> GetByUserId(string userId) => Run(() =>
        {
            var user = long.TryParse(userId, out var pk) ? Store.UserById(pk) : null;
            if (user == null) throw new KeyNotFoundException("No Instagram user " + userId);
            return new UserInfoResponse { User = Store.ToUser(user) };
        });

        // Places whose name, address, city or kind hold the word, nearest to (lat, lng) first.
        public Task<FLocation> SearchLocations(string query, string lat, string lng)
        {
            var q = (query ?? "").Trim();
            double y = Coordinate(lat), x = Coordinate(lng);
            return Run(() => new FLocation
            {
                Items = Store.Data.Places
                    .Where(a => q.Length == 0 || Contains(a.Name, q) || Contains(a.Address, q) || Contains(a.City, q) || Contains(a.Tags, q))
                    .OrderBy(a => Distance(y, x, a.Lat, a.Lng))
                    .Select(a => new Place { Title = a.Name, Subtitle = a.Address, Location = Store.ToLocation(a) }).ToList()
            });
        }

        public Task<LocationFeed> GetLocation(string locationId, string maxId = "") => Run(() =>
        {
            long.TryParse(locationId, out var pk);
            var feed = Page<LocationFeed>(Store.Data.Posts.Where(a => a.Place == pk), maxId);
            feed.RankedItems = new List<MediaOrAd>();
            return feed;
        });

        public Task<Stories> GetStoriesFeed() => Run(() => new Stories
        {
            Tray = Store.Data.Stories.Where(a => a.Items.Any())
                .Select(a => new TrayItem { User = Store.ToUser(Store.UserById(a.User)) }).ToList()
        });

        public Task<UserReel> GetStoriesFeed(string userId) => Run(() =>
        {
            var user = long.TryParse(userId, out var pk) ? Store.UserById(pk) : null;
            if (user == null) throw new KeyNotFoundException("No Instagram user " + userId);
            var story = Store.Data.Stories.FirstOrDefault(a => a.User == pk);
            return new UserReel
            {
                User = Store.ToUser(user),
                Items = story?.Items.Select(Store.Build).ToList() ?? new List<MediaOrAd>()
            };
        });

        public Task<SavedCollectionsRespons> GetUserCollections() => Run(() => new SavedCollectionsRespons
        {
            Items = Store.Data.Collections.Where(a => a.User == Store.Me.Pk).Select(ToItem).ToList()
        });

        public Task<SavedCollectionPostsRespons> GetCollectionPosts(string collectionId) => Run(() =>
        {
            var collection = Mine(collectionId) ?? throw new KeyNotFoundException("No collection " + collectionId);
            return new SavedCollectionPostsRespons
            {
                Items = collection.Posts.Select(a => Store.PostById(a.ToString())).Where(a => a != null)
                    .Select(a => new SavedMedia { Media = Store.Build(a) }).ToList()
            };
        });

        public Task<bool> Like(string mediaId) => Run(() =>
        {
            var post = Store.PostById(mediaId);
            return post != null && Store.Like(post);
        });

        public Task<CollectionItem> CreateCollection(string name, string mediaId) => Run(() =>
        {
            var id = (Store.Data.Collections.Select(a => long.Parse(a.Id)).DefaultIfEmpty(17841000).Max() + 1).ToString();
            var collection = new SeedCollection { Id = id, Name = name?.Trim(), User = Store.Me.Pk, Posts = new List<long>() };
            var post = Store.PostById(mediaId);
            if (post != null) collection.Posts.Add(post.Pk);
            Store.Data.Collections.Add(collection);
            return ToItem(collection);
        });

        // The newest saved post comes first; a post already there is left as it is.
        public Task<bool> AddToCollection(string collectionId, string mediaId) => Run(() =>
        {
            var collection = Mine(collectionId);
            var post = Store.PostById(mediaId);
            if (collection == null || post == null || collection.Posts.Contains(post.Pk)) return false;
            collection.Posts.Insert(0, post.Pk);
            return true;
        });

        static SeedCollection Mine(string id) => Store.Data.Collections.FirstOrDefault(a => a.Id == id && a.User == Store.Me.Pk);

        static CollectionItem ToItem(SeedCollection c) => new CollectionItem
        {
            CollectionId = c.Id,
            CollectionName = c.Name,
            Image = c.Posts.Select(a => Store.PostById(a.ToString())).FirstOrDefault(a => a != null) is SeedPost p
                ? Store.Build(p).DefaultImage.Url.ToString() : null
        };

        static bool Contains(string text, string query) => text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;

        static double Coordinate(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
                ? d : throw new ArgumentException("Not a coordinate: " + text);

        // Great-circle distance in km.
        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 12742 * Math.Asin(Math.Sqrt(h));
        }
    }
}
