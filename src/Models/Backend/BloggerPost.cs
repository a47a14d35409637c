/*
 * Bodies and replies of the influencer post endpoints: BloggerPostRequest lists a post,
 * BloggerPostsResponse holds one page of posts, and DeleteModel names a post to remove.
 */
using System.Collections.Generic;

namespace TelraRo.Models.Backend
{
    public class BloggerPostRequest
    {
        public string ImageUrl { get; set; }
        public string Caption { get; set; }
        public List<string> Images { get; set; }
        public List<string> Urls { get; set; }
        public string StoreName { get; set; }
        public string SocialMediaUrl { get; set; }
        public int SocialMediaInt { get; set; }
        public string MediaId { get; set; }
    }

    public class BloggerPost
    {
        public string Id { get; set; }
        public string DefaultImageUrl { get; set; }
        public string Caption { get; set; }
    }

    public class BloggerPostsResponse
    {
        public List<BloggerPost> Result { get; set; }
    }

    public class DeleteModel
    {
        /// <summary>
        /// Id of a BloggerPost, posted to /api/influencer/posts/delete.
        /// </summary>
        public string Id { get; set; }
    }
}
