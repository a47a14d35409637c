/*
 * Sends an image URL to Google's search-by-image page, reads the HTML reply and turns it into
 * SearchResult records. SearchImageByUrl builds the request and reads the whole body. It then
 * passes that body to the static ExtractFromHtml, which can also parse HTML saved elsewhere. Last,
 * it keeps only results whose Url is non-empty. SearchResult works out Website from Url on each
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using HtmlAgilityPack;
using TelraRo;
using UniMvvm.DataServices.Interfaces;
using WebRequest = System.Net.WebRequest;
using WebResponse = System.Net.WebResponse;

namespace GoogleScrapper
{
    public class Scrapper : IGoogleScrapper
    {
        IRequestProvider http;

        public Scrapper(IRequestProvider requestProvider)
        {
            http = requestProvider;
            
        }

        public async System.Threading.Tasks.Task<List<SearchResult>> SearchImageByUrl(string imageUrl)
        {
            List<SearchResult> searchResults = new List<SearchResult>();
            // Encoding stops '&' or '?' inside the image URL from splitting the outer query
            // string, e.g. "a.jpg?x=1&y=2" becomes "a.jpg%3fx%3d1%26y%3d2".
            imageUrl = HttpUtility.UrlEncode(imageUrl);
             var httpWebRequest = WebRequest.CreateHttp(Settings.GoogleUrl() + "/searchbyimage?image_url=" + imageUrl + "&encoded_image=&image_content=&filename=&hl=en-Us");
            httpWebRequest.Accept = "text/html,application/xhtml+xml,application/xml";
            httpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:19.0) Gecko/20100101 Firefox/19.0";
            httpWebRequest.Headers.Add("Accept-Charset", "ISO-8859-1");
            httpWebRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            // The request asks for gzip or deflate, so automatic decompression is what lets the
            // StreamReader below receive text rather than compressed bytes.
            httpWebRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;



            using (WebResponse response = await httpWebRequest.GetResponseAsync())
            using (StreamReader httpWebStreamReader = new StreamReader(response.GetResponseStream()))
            {



                searchResults = ExtractFromHtml(httpWebStreamReader.ReadToEnd());
            }
            return searchResults.Where(a => !string.IsNullOrEmpty(a.Url)).ToList();
        }
        
        
        public static List<SearchResult> ExtractFromHtml(string html)
        {
            List<SearchResult> searchResults = new List<SearchResult>();

                HtmlDocument document = new HtmlDocument();
                document.LoadHtml(html);

                // Get list of returned results
                var list = document.DocumentNode.Descendants("div").FirstOrDefault(o => o.GetAttributeValue("id", "") == "ires")?.Descendants("div").Where(
                    o => o.GetAttributeValue("class", "") == "rc") ?? Enumerable.Empty<HtmlNode>();

                // Only divs whose class is exactly "rc" under the first div with id "ires" count.
                // If there is no such div, the list is empty and an empty list comes back.
                foreach (var item in list)
                {
                    // Takes the first anchor that has an href attribute; url is null when there is
                    // none.
                    string url = item.Descendants("a")?.FirstOrDefault(a=>a.Attributes["href"]!= null)
                        ?.GetAttributeValue("href", "");

                    string thumbnail = item.Descendants("img")?.FirstOrDefault()
                        ?.GetAttributeValue("src", "");

                    string description = item.Descendants("h3")?.FirstOrDefault()?.InnerText;
                    
                    // Entries with no link, and any link containing "instagram.com", are skipped.
                    if (!string.IsNullOrEmpty(url) && !url.Contains("instagram.com"))
                    {
                        // A missing or empty img src falls back to the fixed globe icon file name.
                        searchResults.Add(new SearchResult { Description = description, Url = url, Thumbnail = !string.IsNullOrEmpty(thumbnail)?thumbnail:"icons8_globe_80.png" });

                    }
                }
                // Results come back in reverse page order, so the last hit on the page is first.
                searchResults.Reverse();

                return searchResults;

        }

    }

    public class SearchResult
    {
        public string Url { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }

        public string Website
        {
            get
            {
                if (string.IsNullOrEmpty(Url))
                {
                    return "";
                }
                // A relative or malformed Url has no host.
                return Uri.TryCreate(Url, UriKind.Absolute, out var uri) ? uri.Host : "";
            }
        }
    }
}
