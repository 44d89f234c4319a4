/*
 * Supplies fixed ILicenseProvider implementations, each returning an already completed task and
 * ignoring the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace LicensingHelpers
{
    internal static class LicenseProviders
    {
        internal sealed class NoLicenseProvider : ILicenseProvider
        {
            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) => Task.FromResult(
                LicenseSource.NoLicense
            );
        }

        internal sealed class KeyFileLicenseProvider : ILicenseProvider
        {
            public string keyFilePath;

            /// <summary>
            /// The file is loaded synchronously inside this call, before the task is created, so
            /// keyFilePath must be set first and any exception from LoadLicenseFromFile reaches the
            /// caller directly instead of being stored in the task.
            /// </summary>
            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) => Task.FromResult(
                    LicenseSource.NewKeyFile(LicensingUtil.LoadLicenseFromFile(keyFilePath))
                );
        }

        internal sealed class KeyContentLicenseProvider : ILicenseProvider
        {
            public string keyFileContent;

            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) => Task.FromResult(
                    LicenseSource.NewKeyFile(("", KeyFileResult.NewKeyData(keyFileContent)))
                );
        }

        internal sealed class TokenErrorLicenseProvider : ILicenseProvider
        {
            /// <summary>
            /// Always reports a ServerLinkError token failure, whatever state any server is in.
            /// </summary>
            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) => Task.FromResult(
                LicenseSource.NewToken(
                    TokenResult.NewTokenError(TokenRetrievalError.ServerLinkError)
                )
            );
        }
    }
}
