using System;
using SQLite;

namespace Beltetro.Data
{
    /// <summary>
    /// A server answer kept for offline use, found again by user, address and parameters.
    /// </summary>
    public class OfflineWebResponse
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Username { get; set; }

        [Indexed]
        public string Address { get; set; }

        public DateTime SavedTime { get; set; }

        /// <summary>
        /// The request body as JSON; empty for a request without one.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// The HTTP method of the request.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The content type of the answer.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// The answer's text; binary answers are kept as base64.
        /// </summary>
        public string Response { get; set; }
    }
}
