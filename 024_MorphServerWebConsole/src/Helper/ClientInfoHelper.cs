/*
 * Reads the client SDK version from the X-Client-Sdk header, expected as name/version, and treats
 * clients below 5.0 or with no readable version as legacy.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Morph.Server.WebConsole.Helper
{
    public static class ClientInfoHelper
    {
        public static bool IsLegacyClient(IHeaderDictionary headers)
        {
            // A missing header, a value with no slash or an unparsable version all count as
            // legacy; "Sdk/4.9.2" is legacy, "Sdk/5.0.1" is not.
            var clientVersionOk = TryGetClientSdkVersion(headers, out var clientVersion);
            if (!clientVersionOk)
                return true;

            return clientVersion < new System.Version(5, 0);
        }

        public static bool TryGetClientSdkVersion(IHeaderDictionary headers, out System.Version version)
        {
            version = null;
            if (!headers.TryGetValue("X-Client-Sdk", out StringValues productHeaderValue))
            {
                return false;
            }

            // Only the part after the first slash is parsed; Version.TryParse needs at least
            // major.minor, so "Sdk/5" fails and the method returns false.
            var productNameWithVersion = productHeaderValue.ToString().Split(new[] { '/' });
            if (productNameWithVersion.Length < 2)
            {
                return false;
            }

            if (System.Version.TryParse(productNameWithVersion[1], out version))
            {
                return true;
            }

            return false;
        }
    }
}
