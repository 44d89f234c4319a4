/*
 * Decides from request headers which shared-connector and client features a caller supports, using
 * versions parsed by ClientInfoHelper. Missing or unparsable headers make the legacy and
 * Sp2-incompatible checks return true, the V6 check return false, and Build fall back to a fixed
 * feature set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public static class ClientSupportedFeaturesBuilder
    {
        public const string SharedConnectorsV6FeatureHeader = "X-SharedConnectors-V6";

        /// <summary>
        /// Version(5, 0) has no build part and sorts below 5.0.0, so a client at 5.0.0 still meets
        /// this minimum.
        /// </summary>
        private static readonly Version MinSharedConnectorsClientVersion = new Version(5, 0);
        private static readonly Version MinSp2ConnectorClientVersion = new Version(5, 9, 8, 99);
        private static readonly Version MinV6ConnectorClientVersion = new Version(6, 1);

        public static bool IsSharedConnectorsLegacyClient(IDictionary<string, StringValues> headers)
        {
            Version version;
            if (!ClientInfoHelper.TryGetClientSdkVersion(headers, out version))
                return true;

            // A client is legacy when its SDK version is below 5.0 or absent.
            return version < MinSharedConnectorsClientVersion;
        }

        //We need to apply restrictions based on support of database connection features
        public static bool IsSharedConnectorsSp2IncompatibleClient(IDictionary<string, StringValues> headers)
        {
            var versionOption = ClientInfoHelper.TryGetClientVersion(headers);
            if (versionOption.IsNone())
                return true;

            var version = versionOption.Value;
            return version >= MinSharedConnectorsClientVersion && version < MinSp2ConnectorClientVersion;
        }

        //Allows the client to explicitly signalize V6 shared connectors capability
        public static bool IsSharedConnectorsV6Client(IDictionary<string, StringValues> headers)
        {
            StringValues value;
            if (headers.TryGetValue(SharedConnectorsV6FeatureHeader, out value))
            {
                var raw = value.ToString();
                // Only "1" or "true" in any case opts in; "0", "yes" or an empty value fall
                // through to the version check.
                if (!string.IsNullOrWhiteSpace(raw) &&
                    (raw == "1" || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }

            //Fallback to version-based detection based on ClientId header
            var versionOption = ClientInfoHelper.TryGetClientVersion(headers);
            if (!versionOption.IsNone())
            {
                var version = versionOption.Value;
                // Versions 6.1 and later qualify; 6.0.9 does not.
                return version >= MinV6ConnectorClientVersion;
            }

            return false;
        }

        public static ClientSupportedFeatures Build(InitiatorType initiatorType, IDictionary<string, StringValues> headers)
        {
            // The three flags need SDK versions 5.2, 5.0 and 5.8.0; without a parsable SDK version
            // only the third is set. A reported "5.8" has no build part and compares below 5.8.0.
            return ClientInfoHelper.TryGetClientSdkVersion(headers)
                .Match(
                    v => new ClientSupportedFeatures(
                        v >= new Version(5, 2),
                        v >= new Version(5, 0),
                        v >= new Version(5, 8, 0)),
                    () => new ClientSupportedFeatures(false, false, true)
                );
        }
    }
}
