using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Beltetro.Models;

namespace Beltetro.Helpers
{
    /// <summary>
    /// Reads an RSS 2.0 feed from a URL into RSSItem objects.
    /// </summary>
    public static class RSSHelper
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";

        /// <summary>
        /// Downloads the feed and returns its items in feed order. A failed request (or a feed that
        /// is not RSS) throws, so the caller can report it.
        /// </summary>
        public static async Task<IEnumerable<RSSItem>> LoadRSSItemsFromUri(string uri)
        {
            using (var response = await Http.GetAsync(uri).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"The feed answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");

                var channel = XDocument.Parse(text).Root?.Element("channel");
                if (channel == null)
                    throw new FormatException("The answer is not an RSS feed.");

                return channel.Elements("item").Select(ToRSSItem).ToList();
            }
        }

        private static RSSItem ToRSSItem(XElement item)
        {
            return new RSSItem
            {
                Title = (string)item.Element("title"),
                Link = (string)item.Element("link"),
                Summary = (string)item.Element("description"),
                ImageUrl = GetImageUrl(item),
                PubDate = ParseDate((string)item.Element("pubDate"))
            };
        }

        /// <summary>
        /// The first image enclosure, else a media:content or media:thumbnail URL.
        /// </summary>
        private static string GetImageUrl(XElement item)
        {
            var enclosure = item.Elements("enclosure")
                .FirstOrDefault(e => ((string)e.Attribute("type") ?? "image/").StartsWith("image/", StringComparison.OrdinalIgnoreCase));
            if (enclosure != null)
                return (string)enclosure.Attribute("url");

            var media = item.Elements(Media + "content").Concat(item.Descendants(Media + "thumbnail")).FirstOrDefault();
            return (string)media?.Attribute("url");
        }

        /// <summary>
        /// RSS dates are RFC 822 ("Mon, 02 Sep 2024 10:00:00 GMT" or "+0200"); they are kept as local time.
        /// </summary>
        private static DateTime ParseDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return DateTime.MinValue;

            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var date))
                return date.LocalDateTime;

            // A two-letter zone such as "EST" is not understood by TryParse: read the rest as UTC.
            var withoutZone = value.Trim();
            var lastSpace = withoutZone.LastIndexOf(' ');
            if (lastSpace > 0 && DateTime.TryParse(withoutZone.Substring(0, lastSpace), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var utc))
                return utc.ToLocalTime();

            return DateTime.MinValue;
        }
    }
}
