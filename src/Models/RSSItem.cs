using System;

namespace Beltetro.Models
{
    /// <summary>
    /// One entry of an RSS feed, as RSSHelper reads it: shown in the feed list and on the detail page.
    /// </summary>
    [Serializable]
    public class RSSItem
    {
        public string Title { get; set; }

        public string Link { get; set; }

        /// <summary>
        /// The item's description; may hold HTML (shown by an HtmlLabel).
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// The picture of the item (enclosure or media URL), null when the item has none.
        /// </summary>
        public string ImageUrl { get; set; }

        public DateTime PubDate { get; set; }
    }
}
