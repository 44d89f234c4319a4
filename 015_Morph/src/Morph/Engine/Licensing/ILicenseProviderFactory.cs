using Morph.Engine;

using Newtonsoft.Json;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;


namespace Morph.Engine.Licensing
{
    /// <summary>
    /// Defines an interface for classes that are able to create license providers
    /// for the Morph Engine.
    /// </summary>
    public interface ILicenseProviderFactory
    {
        /// <summary>
        /// Takes the F# contracts' license configuration and returns an engine license provider
        /// built from it.
        /// </summary>
        Types.ILicenseProvider CreateProvider(FSContracts.LicensingTypes.LicenseConfiguration configuration);
    }
}
