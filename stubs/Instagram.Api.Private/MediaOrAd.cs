// Stand-in for the Instagram SDK's timeline post (MediaOrAd): a post or story item, with carousel navigation.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Instagram.Api.Private.Client.Base;
using Instagram.Api.Private.Client.Comments;

namespace Instagram.Api.Private.Client.TimeLine
{
    public class MediaOrAd : INotifyPropertyChanged
    {
        int carouselIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public long? Pk { get; set; }
        public string Code { get; set; }
        public User User { get; set; }
        public Caption Caption { get; set; }
        public Locations.Items.Location Location { get; set; }
        public long LikeCount { get; set; }
        public long CommentCount { get; set; }
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
        public ImageVersions2 ImageVersions2 { get; set; }
        public List<CarouselItem> CarouselMedia { get; set; }

        List<VideoVersion> videoVersions;
        double? videoDuration;

        public List<VideoVersion> VideoVersions
        {
            get => HasCarousel ? Current.VideoVersions : videoVersions;
            set => videoVersions = value;
        }

        public double? VideoDuration
        {
            get => HasCarousel ? Current.VideoDuration : videoDuration;
            set => videoDuration = value;
        }

        public bool HasCarousel => CarouselMedia != null && CarouselMedia.Count > 0;

        CarouselItem Current => CarouselMedia[carouselIndex];

        // "2/3" while the second of three carousel items shows; null for a single post.
        public string CurrentCarouselItem => HasCarousel ? $"{carouselIndex + 1}/{CarouselMedia.Count}" : null;

        public Candidate DefaultImage => (HasCarousel ? Current.ImageVersions2 : ImageVersions2)?.Candidates?.FirstOrDefault();

        public void GoToNextItem() => Move(1);

        public void GoToPreviousItem() => Move(-1);

        void Move(int step)
        {
            if (!HasCarousel) return;
            carouselIndex = (carouselIndex + step + CarouselMedia.Count) % CarouselMedia.Count;
            foreach (var name in new[] { nameof(DefaultImage), nameof(CurrentCarouselItem), nameof(VideoDuration), nameof(VideoVersions) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
