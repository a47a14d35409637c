/*
 * Scans a caption with one regex and writes each match as an anchor. The text between matches is
 * copied with escaping, so the result is HTML with its line breaks as <br>.
 */
using System.Text;
using System.Text.RegularExpressions;
using TelraRo.Services.Interfaces;

namespace TelraRo.Services
{
    /// <summary>
    /// Turns a caption into HTML for HtmlLabel: every word becomes a link whose href is the word
    /// itself, #tags and @names link to Instagram, web addresses link to themselves.
    /// </summary>
    public class TextAnalyser : ITextAnalyser
    {
        /// <summary>
        /// The alternatives are tried in order at each position, so a full URL wins over a bare
        /// domain and a domain wins over a plain word. URLs and domain paths cannot end in closing
        /// punctuation, so "see example.com." links example.com without the final dot.
        /// </summary>
        static readonly Regex Token = new Regex(
            @"(?<url>(?:https?://|www\.)[^\s<>""]*[^\s<>"".,!?;:)\]])|(?<domain>[\p{L}\p{N}-]+(?:\.[\p{L}\p{N}-]+)*\.(?:com|net|org|io|co|shop|store)\b(?:/[^\s<>""]*[^\s<>"".,!?;:)\]])?)|#(?<tag>[\p{L}\p{N}_]+)|@(?<name>[\p{L}\p{N}_]+(?:\.[\p{L}\p{N}_]+)*)|(?<word>[\p{L}\p{N}_]+(?:['’-][\p{L}\p{N}_]+)*)",
            RegexOptions.IgnoreCase);

        public string AnalyseCaption(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                return caption;
            }

            var html = new StringBuilder();
            var last = 0;
            foreach (Match match in Token.Matches(caption))
            {
                // The text between the previous match and this one, such as spaces and punctuation
                // the regex skipped.
                html.Append(Text(caption.Substring(last, match.Index - last)));
                if (match.Groups["url"].Success)
                {
                    var url = match.Value;
                    Link(html, url.StartsWith("www.", System.StringComparison.OrdinalIgnoreCase) ? "http://" + url : url, url);
                }
                else if (match.Groups["domain"].Success)
                {
                    Link(html, "http://" + match.Value, match.Value);
                }
                else if (match.Groups["tag"].Success)
                {
                    Link(html, "https://www.instagram.com/explore/tags/" + match.Groups["tag"].Value, match.Value);
                }
                else if (match.Groups["name"].Success)
                {
                    Link(html, "https://www.instagram.com/" + match.Groups["name"].Value, match.Value);
                }
                else
                {
                    Link(html, match.Value, match.Value);
                }

                last = match.Index + match.Length;
            }

            html.Append(Text(caption.Substring(last)));
            return html.ToString();
        }

        /// <summary>
        /// Only double quotes are changed in the href, to %22; the link text gets the same escaping
        /// as plain text.
        /// </summary>
        static void Link(StringBuilder html, string href, string text) =>
            html.Append("<a href=\"").Append(href.Replace("\"", "%22")).Append("\">").Append(Text(text)).Append("</a>");

        /// <summary>
        /// Escapes only &lt; and &gt;, and turns each CRLF or LF into &lt;br&gt; followed by a
        /// newline.
        /// </summary>
        static string Text(string text) =>
            text.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "\n").Replace("\n", "<br>\n");
    }
}
