/*
 * Builds one search link per shopping or travel site for a free-text query. The static Sites table
 * holds a category, a display name, a URL template with a {0} slot and a browser flag for each
 * site; GetUrls escapes the query once and formats every template with it. GroupedListUrls is a
 * separate short-name and title pair.
 */
using System;
using System.Collections.Generic;

namespace TelraRo.Models
{
    /// <summary>
    /// A website of the Find It page; GetUrls fills each site's search URL with the query.
    /// </summary>
    public class SearchUrlModel
    {
        public string Category { get; set; }
        public string WebsiteName { get; set; }
        public string Url { get; set; }
        public bool OpenInDeviceBrowser { get; set; }

        /// <summary>
        /// Each row holds category, website name, URL template, and either "browser" or empty; only
        /// the exact text "browser" sets OpenInDeviceBrowser.
        /// </summary>
        static readonly string[][] Sites =
        {
            new[] {"Fashion", "Amazon Fashion", "https://www.amazon.com/s?k={0}&i=fashion", ""},
            new[] {"Fashion", "ASOS", "https://www.asos.com/search/?q={0}", ""},
            new[] {"Fashion", "Zalando", "https://www.zalando.co.uk/catalog/?q={0}", "browser"},
            new[] {"Electronics", "Best Buy", "https://www.bestbuy.com/site/searchpage.jsp?st={0}", ""},
            new[] {"Electronics", "Newegg", "https://www.newegg.com/p/pl?d={0}", "browser"},
            new[] {"Books", "Goodreads", "https://www.goodreads.com/search?q={0}", ""},
            new[] {"Home", "IKEA", "https://www.ikea.com/us/en/search/?q={0}", ""},
            new[] {"Home", "Wayfair", "https://www.wayfair.com/keyword.php?keyword={0}", ""},
            new[] {"Beauty", "Sephora", "https://www.sephora.com/search?keyword={0}", ""},
            new[] {"Travel", "Booking.com", "https://www.booking.com/searchresults.html?ss={0}", "browser"},
            new[] {"Travel", "TripAdvisor", "https://www.tripadvisor.com/Search?q={0}", ""},
            new[] {"Marketplace", "eBay", "https://www.ebay.com/sch/i.html?_nkw={0}", ""},
            new[] {"Marketplace", "Etsy", "https://www.etsy.com/search?q={0}", ""}
        };

        public static List<SearchUrlModel> GetUrls(string query)
        {
            var q = Uri.EscapeDataString(query ?? "");
            var list = new List<SearchUrlModel>();
            foreach (var s in Sites)
            {
                list.Add(new SearchUrlModel
                {
                    Category = s[0],
                    WebsiteName = s[1],
                    Url = string.Format(s[2], q),
                    OpenInDeviceBrowser = s[3] == "browser"
                });
            }

            // The list follows the order of the Sites table, and each call returns a new list.
            return list;
        }
    }

    public class GroupedListUrls
    {
        public string ShortName { get; set; }
        public string Title { get; set; }
    }
}
