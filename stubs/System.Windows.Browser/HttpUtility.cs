// Stand-in for Silverlight: HTML text encoding.
using System.Net;

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        /// <summary>
        /// Replaces character and entity references with the characters they stand for.
        /// </summary>
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }
    }
}
