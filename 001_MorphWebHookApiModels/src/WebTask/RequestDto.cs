/*
 * Request details: the caller's IPv4 and IPv6 addresses and user agent.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class RequestDto
    {
        public string IpAddressV4 { get; set; }

        public string IpAddressV6 { get; set; }

        public string UserAgent { get; set; }
    }
}
