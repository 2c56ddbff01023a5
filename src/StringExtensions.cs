namespace Beltetro
{
    public static class StringExtensions
    {
        /// <summary>
        /// The last <paramref name="count"/> characters of the text (all of it when shorter).
        /// </summary>
        public static string Last(this string s, int count)
        {
            if (s == null || s.Length <= count)
                return s;
            return s.Substring(s.Length - count);
        }
    }
}
