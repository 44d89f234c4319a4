/*
 * Supplies license and license-preview sources, and the tokens behind them, by talking to a
 * license server through the server SDK client. CreateLicenseProvider reads the server link data
 * once and parses its URL. A valid URL yields a provider built by LicenseWorkflows around a new
 * client, while an invalid one yields a fixed provider whose license and preview both report a
 * server-link error. Each async member hands this instance and the cancellation token to a
 * LicenseWorkflows flow and runs it as a Task through Ply. Disposing the provider disposes its
 * server client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Morph.CSContracts.Network;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Client;

[Serializable]
internal sealed class LicenseProvider2 : IRefreshableLicenseProvider, IDisposable
{
    internal ITokenStore licenseConfig;
    internal IExtendedMorphServerApiClient serverClient;
    internal DesktopEnvironmentInfo desktopEnvironment;

    /// <summary>
    /// An absent fingerprint is passed to the SSL manager as null. Calls through the resulting
    /// client time out after 10 seconds.
    /// </summary>
    internal static IExtendedMorphServerApiClient CreateServerClient(Uri location, FSharpOption<string> fingerprint)
    {
        var fingerprintValue = fingerprint != null ? fingerprint.Value : null;
        var certificateValidatorF = SslManager.CreateCertificateValidationCallbackForSdk(fingerprintValue);
        var clientConfiguration = new ClientConfiguration
        {
            ApiUri = location,
            OperationTimeout = TimeSpan.FromSeconds(10d),
            ServerCertificateCustomValidationCallback = certificateValidatorF
        };
        return new ExtendedMorphServerApiClient(clientConfiguration);
    }

    internal static ILicenseProvider CreateLicenseProvider(
        Func<ServerLinkData> linkDataGetter,
        EnvironmentInfo environmentInfoMetadata)
    {
        var serverLinkData = linkDataGetter();
        var serverLocationInitialAttempt = LicenseWorkflows.ParseServerUri(serverLinkData.LicenseServerUrl);
        // Only the Ok case reaches the server. Error, and any other tag, share the fallback below.
        switch (serverLocationInitialAttempt.Tag)
        {
            case FSharpResult<Uri, Exception>.Tags.Ok:
                var serverLocation = serverLocationInitialAttempt.ResultValue;
                var serverClient = CreateServerClient(serverLocation, serverLinkData.AllowedCertificateFingerprint);
                return LicenseWorkflows.CreateProvider(serverClient, environmentInfoMetadata);
            case FSharpResult<Uri, Exception>.Tags.Error:
            default:
                // The fallback never contacts the server. Both sources are preset to a
                // ServerLinkError token error, so callers receive that result instead of an
                // exception.
                var transientLicenseMessage = LicenseSource.NewToken(TokenResult.NewTokenError(TokenRetrievalError.ServerLinkError));
                var transientPreviewMessage = LicensePreviewSource.NewToken(TokenPreviewResult.NewTokenError(TokenRetrievalError.ServerLinkError));
                return new LicenseProvider(transientLicenseMessage, transientPreviewMessage);
        }
    }

    void IDisposable.Dispose()
    {
        serverClient.Dispose();
    }

    /// <summary>
    /// Each member builds a new flow object per call, so concurrent calls share only this
    /// instance's fields.
    /// </summary>
    Task<LicensePreviewSource> ILicenseProvider.PreviewLicenseSourceAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<LicensePreviewSource>(new LicenseWorkflows.PreviewLicenseSourceFlow(this, ct));
    }

    Task<LicenseSource> IRefreshableLicenseProvider.ObtainRefreshedLicenseSourceAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<LicenseSource>(new LicenseWorkflows.RefreshLicenseSourceFlow(this, ct));
    }

    Task<LicenseSource> ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<LicenseSource>(new LicenseWorkflows.ObtainLicenseSourceFlow(this, ct));
    }

    internal Task<TokenPreviewResult> PreviewTokenAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<TokenPreviewResult>(new LicenseWorkflows.PreviewTokenFlow(this, ct));
    }

    internal Task<TokenResult> GetTokenAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<TokenResult>(new LicenseWorkflows.ObtainTokenFlow(this, ct));
    }

    internal Task<TokenResult> RefreshTokenAsync(CancellationToken ct)
    {
        return TplPrimitives.runAsTask<TokenResult>(new LicenseWorkflows.RefreshTokenFlow(this, ct));
    }
}
