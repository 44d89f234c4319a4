/*
 * Supplies fixed lists of common HTTP header names, each paired with suggested values. One list is
 * for request headers and one is for response headers. Every call builds new arrays, so callers
 * may change the result without affecting later calls.
 */
namespace Morph.DataDrivers.WebRequests
{
    public static class WebRequestFrequentValues
    {

        /// <summary>
        /// Returns nine request headers. Accept-Charset carries an empty suggestion list. Every
        /// entry passes an empty string as its third constructor argument.
        /// </summary>
        public static FrequentHeader[] GetFequentRequestHeaders()
        {
            return new[]
            {
                new FrequentHeader("Accept", new[]
                {
                    "application/json",
                    "application/xml"
                }, ""),
                new FrequentHeader("Accept-Charset", new string[] { }, ""),
                new FrequentHeader("Accept-Encoding", new[]
                {
                    "gzip",
                    "compress",
                    "deflate",
                    "br",
                    "identity",
                    "*"
                }, ""),
                new FrequentHeader("Accept-Language", new[]
                {
                    "en-US",
                    "en",
                    "en-RU",
                    "q=0.9",
                    "q=0.8",
                    "q=0.7"
                }, ""),
                new FrequentHeader("Authorization", new[] {"Bearer"}, ""),
                new FrequentHeader("Cache-Control", new[]
                {
                    "no-cache",
                    "no-store",
                    "private",
                    "A-IM",
                    "DNT"
                }, ""),
                new FrequentHeader("Content-MD5", new[]
                {
                    "Content-MD5",
                    "Content-Encoding",
                    "Content-Language",
                    "Content-Length"
                }, ""),
                new FrequentHeader("Content-Type", new[]
                {
                    "application/json",
                    "application/xml",
                    "text/x-markdown"
                }, ""),
                new FrequentHeader("Expect", new[] {"100-Continue"}, "")
            };
        }
        /// <summary>
        /// Response headers hold a single Content-Type entry with JSON and XML suggestions.
        /// </summary>
        public static FrequentHeader[] GetFequentResponseHeaders()
        {
            return new[]
            {
                new FrequentHeader("Content-Type", new[] {"application/json", "application/xml"}, "")
            };
        }



    }
}
