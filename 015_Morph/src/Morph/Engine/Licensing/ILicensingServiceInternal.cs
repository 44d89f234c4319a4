using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.Licensing.Types;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine.Licensing
{
    /// <summary>
    /// An interface that expands on the public service by allowing unit tests
    /// cover internal methods.
    /// </summary>
    internal interface ILicensingServiceInternal : ILicensingService
    {
        /// <summary>
        /// Resolves a license for the Morph Engine to use from all valid license providers (writing a log entry for every issue encountered).
        /// </summary>
        /// <param name="cancellationToken">Cancel at any time this task is running.</param>
        /// <returns>A validated license token.</returns>
        Task<FSharpResult<LicenseFeatures, Error>> ResolveLicenseForEngineAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the configured path to the license key file, or <see cref="FSharpOption{string}.None"/> if not configured.
        /// </summary>
        FSharpOption<string> GetLicenseKeyFilePath();
    }
}
