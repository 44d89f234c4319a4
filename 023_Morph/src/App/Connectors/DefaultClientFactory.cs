/*
 * Supplies HttpClient instances through a nested static factory, building a new default-configured
 * client on every call.
 */
using System.Net.Http;

namespace App.Connectors
{
    internal static class HttpClientFactory
    {
        internal static class DefaultClientFactory
        {
            internal static HttpClient Invoke(string name)
            {
                return new HttpClient();
            }
        }
    }
}
