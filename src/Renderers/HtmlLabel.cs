using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using Xamarin.Forms;

namespace TelraRo.Renderers
{
    /// <summary>
    /// A label whose Text is HTML; the platform renderer shows its links and calls SendNavigated
    /// with the href of the tapped one.
    /// </summary>
    public class HtmlLabel : Label
    {
        public event EventHandler<WebNavigatingEventArgs> Navigated;

        public void SendNavigated(string href)
        {
            Navigated?.Invoke(this, new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = href }, href));
        }

        /// <summary>
        /// The text without markup, entities decoded.
        /// </summary>
        public string PlainText => string.IsNullOrEmpty(Text) ? "" : WebUtility.HtmlDecode(Parse().DocumentNode.InnerText);

        /// <summary>
        /// The links in document order: shown text and href.
        /// </summary>
        public IList<KeyValuePair<string, string>> GetLinks()
        {
            if (string.IsNullOrEmpty(Text)) return new List<KeyValuePair<string, string>>();
            return Parse().DocumentNode.Descendants("a")
                .Where(a => a.Attributes["href"] != null)
                .Select(a => new KeyValuePair<string, string>(WebUtility.HtmlDecode(a.InnerText),
                    WebUtility.HtmlDecode(a.GetAttributeValue("href", ""))))
                .ToList();
        }

        HtmlDocument Parse()
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(Text);
            return doc;
        }
    }
}
