/*
 * Shape of the image search reply: a list of scored results, each with the product metadata that
 * LikedItems copies and that LocalSqlDb matches on SavedUrl and DestUrl.
 */
using System.Collections.Generic;

namespace TelraRo.Models.Backend
{
    public class ImageSearchResponseModel
    {
        /// <summary>
        /// Null in the empty model that Backend returns after a failed search.
        /// </summary>
        public List<ImageSearchResponseResult> Result { get; set; }
    }

    public class ImageSearchResponseResult
    {
        public double Score { get; set; }
        public Metadata Metadata { get; set; }
    }

    public class Metadata
    {
        public string Title { get; set; }
        public string Desc { get; set; }
        public string Price { get; set; }
        public string Currency { get; set; }
        public string DestUrl { get; set; }
        public string OriginUrl { get; set; }
        public string SavedUrl { get; set; }
        public List<InnerProduct> InnerItems { get; set; }
    }

    public class InnerProduct
    {
        public string ImageUrl { get; set; }
        public string Url { get; set; }
    }
}
