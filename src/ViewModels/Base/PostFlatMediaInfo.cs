namespace TelraRo.ViewModels.Base
{
    /// <summary>
    /// One story item reduced to its media: a video when it has a video URL, else an image.
    /// </summary>
    public class PostFlatMediaInfo
    {
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public string VideoUrl { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool IsVideo => !string.IsNullOrEmpty(VideoUrl);
        public bool IsImage => !IsVideo;
    }
}
