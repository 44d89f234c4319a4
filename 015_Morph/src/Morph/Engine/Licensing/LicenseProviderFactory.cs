/*
 * Turns a LicenseConfiguration into the license provider for that configuration. A key file path
 * or key file content gets the matching key-file provider. A lease-from-server configuration
 * produces its URL through a callback and, when that URL is absolute, gets a token provider built
 * with environmentInfo. Anything else gets a provider that reports no configuration.
 */
using System;
using Morph.Engine.Licensing.LicenseKey;
using Morph.Engine.Licensing.LicenseToken;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Engine.Licensing
{
    [Serializable]
    internal sealed class LicenseProviderFactory : ILicenseProviderFactory
    {
        /// <summary>
        /// Passed to the token provider in the lease-from-server case; it has to be assigned before
        /// CreateProvider handles that case.
        /// </summary>
        internal EnvironmentInfo environmentInfo;

        ILicenseProvider ILicenseProviderFactory.CreateProvider(LicenseConfiguration a)
        {
            // Union tags count from 0 in declaration order, so tag 0 and any tag other than 1 to 3
            // fall to the default branch.
            switch (a.Tag)
            {
                case 1:
                    {
                        var keyFilePath = (LicenseConfiguration.KeyFilePath)a;
                        var item = keyFilePath.Item;
                        return new DefaultKeyFileLicenseProvider(item);
                    }
                case 2:
                    {
                        var keyFileContent = (LicenseConfiguration.KeyFileContent)a;
                        var item1 = keyFileContent.Item;
                        return new KeyFileContentLicenseProvider(item1);
                    }
                case 3:
                    {
                        var leaseFromServer = (LicenseConfiguration.LeaseFromServer)a;
                        var func = leaseFromServer.Item;
                        // The URL callback runs on every CreateProvider call, so each provider
                        // gets the value the callback returns at that moment.
                        var str = func();
                        if (!Uri.TryCreate(str, UriKind.Absolute, out Uri uri))
                        {
                            // A relative or malformed URL, for example "licenses/lease", does not
                            // throw; it yields a provider that is already in a failed state.
                            return new PreConfiguredFailedLicenseProvider();
                        }
                        else
                        {
                            return TokenProvider.djd(uri, environmentInfo);
                        }
                    }
                default:
                    {
                        return new NotConfiguredLicenseProvider();
                    }
            }
        }
    }
}
