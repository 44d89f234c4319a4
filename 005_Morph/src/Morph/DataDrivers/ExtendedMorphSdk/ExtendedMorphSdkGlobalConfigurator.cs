/*
 * Sets the global ClientId and ClientType from looked-up strings, with one method for a desktop
 * client and one for a server client. The config is static, so whichever method runs last wins.
 */
using Morph.Server.Sdk.Client;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    public static class ExtendedMorphSdkGlobalConfigurator
    {
        public static void ConfigureDesktopClient()
        {
            MorphServerApiClientGlobalConfig.ClientId = StringResolver.Lookup(-1523366574);
            MorphServerApiClientGlobalConfig.ClientType = StringResolver.Lookup(-1523366606);
        }
        
        public static void ConfigureServerClient()
        {
            MorphServerApiClientGlobalConfig.ClientId = StringResolver.Lookup(-1523366625);
            MorphServerApiClientGlobalConfig.ClientType = StringResolver.Lookup(-1523366658);
        }
    }
}
