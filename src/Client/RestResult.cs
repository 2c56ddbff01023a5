namespace OBRIRIO.Client
{
    /// <summary>
    /// The answer to a call whose failure the caller handles itself (sign up, save).
    /// </summary>
    public class RestResult
    {
        public int StatusCode { get; set; }

        /// <summary>
        /// The answer's "Result" (for a save: the id of the run).
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// The server's message on success.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The server's reason on failure.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
