// The lease workflows of the server-lease licence provider (src/LicenseProvider2.cs): the server
// address check, the provider's creation, and the token and licence-source flows its members run as
// Ply tasks, built like the service workflows of LicenseWorkflows2.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.Sdk.Exceptions;
using Ply;

internal static class LicenseWorkflows
{
    /// <summary>
    /// The token version this client reads back from the server.
    /// </summary>
    internal const int SupportedTokenVersion = 1;

    /// <summary>
    /// The licence server's address as an absolute http or https URI; anything else is an error
    /// value, never an exception.
    /// </summary>
    internal static FSharpResult<Uri, Exception> ParseServerUri(string licenseServerUrl)
    {
        try
        {
            var uri = new Uri(licenseServerUrl, UriKind.Absolute);
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return FSharpResult<Uri, Exception>.NewError(new UriFormatException("The licence server address is not an http or https address: " + licenseServerUrl));
            }
            return FSharpResult<Uri, Exception>.NewOk(uri);
        }
        catch (Exception ex)
        {
            return FSharpResult<Uri, Exception>.NewError(ex);
        }
    }

    /// <summary>
    /// Only a desktop leases a licence from a server: its token is kept in the desktop's token
    /// cache file. The command line and the server have no token provider.
    /// </summary>
    internal static ILicenseProvider CreateProvider(IExtendedMorphServerApiClient serverClient, EnvironmentInfo environmentInfo)
    {
        if (environmentInfo is EnvironmentInfo.Desktop desktop)
        {
            var desktopEnvironment = desktop.Item;
            var cachePath = desktopEnvironment.TokenCachePath;
            return new LicenseProvider2
            {
                serverClient = serverClient,
                desktopEnvironment = desktopEnvironment,
                licenseConfig = new FileTokenStore(Path.GetDirectoryName(cachePath) ?? string.Empty, cachePath)
            };
        }
        serverClient.Dispose();
        throw new InvalidOperationException("No licence lease from a server is implemented for a command-line application or a server.");
    }

    /// <summary>
    /// The request the server signs a token for: the desktop's account and domain, and its version.
    /// </summary>
    internal static ObtainLicenseRequest CreateRequest(LicenseProvider2 provider)
    {
        var desktop = provider.desktopEnvironment;
        return new ObtainLicenseRequest
        {
            SupportedTokenVersion = SupportedTokenVersion,
            Signature = desktop.DomainName,
            UserName = desktop.AccountName,
            AppName = "Desktop",
            AppVersion = desktop.AppVersion.ToString(),
            ClientDateTime = DateTime.UtcNow
        };
    }

    /// <summary>
    /// A failure to reach the server is a connection error; a refusal the server answered with is
    /// an obtaining error carrying its message; anything else is a server error.
    /// </summary>
    internal static TokenRetrievalError ToRetrievalError(Exception ex)
    {
        if (ex is HttpRequestException || ex is SocketException || ex is TimeoutException || ex is OperationCanceledException)
        {
            return TokenRetrievalError.NewConnectionError(ex);
        }
        if (ex is MorphClientBaseException)
        {
            return TokenRetrievalError.NewTokenObtainigError(ex, ex.Message);
        }
        return TokenRetrievalError.NewServerError(ex);
    }

    /// <summary>
    /// Asks the server for a new token; a token obtained is written to the token store.
    /// </summary>
    internal static Ply<TokenResult> RequestToken(LicenseProvider2 provider, CancellationToken ct)
    {
        Task<FSharpResult<ObtainLicenseResponse, Exception>> response;
        try
        {
            response = provider.serverClient.ObtainLicenseAsync(CreateRequest(provider), ct);
        }
        catch (Exception ex)
        {
            return new Ply<TokenResult>(TokenResult.NewTokenError(ToRetrievalError(ex)));
        }
        return LicenseWorkflows2.AwaitThen(CatchFault(response), (FSharpResult<ObtainLicenseResponse, Exception> result) =>
        {
            if (result.IsOk)
            {
                var token = result.ResultValue.EncodedToken;
                provider.licenseConfig.WriteToken(token);
                return new Ply<TokenResult>(TokenResult.NewTokenData(token));
            }
            return new Ply<TokenResult>(TokenResult.NewTokenError(ToRetrievalError(result.ErrorValue)));
        });
    }

    /// <summary>
    /// A faulted call comes back as an error value like the ones the client returns itself.
    /// </summary>
    internal static Task<FSharpResult<T, Exception>> CatchFault<T>(Task<FSharpResult<T, Exception>> task)
    {
        return task.ContinueWith(t => t.IsFaulted
            ? FSharpResult<T, Exception>.NewError(t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception)
            : t.IsCanceled
                ? FSharpResult<T, Exception>.NewError(new OperationCanceledException())
                : t.Result, TaskScheduler.Default);
    }

    /// <summary>
    /// The token kept in the store when there is one, otherwise a new one from the server.
    /// </summary>
    [Serializable]
    internal sealed class ObtainTokenFlow : FSharpFunc<Unit, Ply<TokenResult>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal ObtainTokenFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<TokenResult> Invoke(Unit unitVar0)
        {
            var stored = Provider.licenseConfig.ReadToken();
            if (stored != null && !string.IsNullOrWhiteSpace(stored.Value))
            {
                return new Ply<TokenResult>(TokenResult.NewTokenData(stored.Value));
            }
            return RequestToken(Provider, CancellationToken);
        }
    }

    /// <summary>
    /// Always a new token from the server, whatever the store holds.
    /// </summary>
    [Serializable]
    internal sealed class RefreshTokenFlow : FSharpFunc<Unit, Ply<TokenResult>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal RefreshTokenFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<TokenResult> Invoke(Unit unitVar0) => RequestToken(Provider, CancellationToken);
    }

    /// <summary>
    /// What the server would lease (licensee and expiry), without leasing it; nothing is stored.
    /// </summary>
    [Serializable]
    internal sealed class PreviewTokenFlow : FSharpFunc<Unit, Ply<TokenPreviewResult>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal PreviewTokenFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<TokenPreviewResult> Invoke(Unit unitVar0)
        {
            Task<FSharpResult<PreviewLicenseResponse, Exception>> response;
            try
            {
                response = Provider.serverClient.PreviewLicenseAsync(CreateRequest(Provider), CancellationToken);
            }
            catch (Exception ex)
            {
                return new Ply<TokenPreviewResult>(TokenPreviewResult.NewTokenError(ToRetrievalError(ex)));
            }
            return LicenseWorkflows2.AwaitThen(CatchFault(response), (FSharpResult<PreviewLicenseResponse, Exception> result) =>
            {
                if (result.IsOk)
                {
                    var preview = result.ResultValue;
                    return new Ply<TokenPreviewResult>(TokenPreviewResult.NewTokenPreviewData(
                        new TokenPreview(preview.LicenseeName, preview.LicenseeEmail, preview.ExpiresAt)));
                }
                return new Ply<TokenPreviewResult>(TokenPreviewResult.NewTokenError(ToRetrievalError(result.ErrorValue)));
            });
        }
    }

    [Serializable]
    internal sealed class ObtainLicenseSourceFlow : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal ObtainLicenseSourceFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0) =>
            LicenseWorkflows2.AwaitThen(Provider.GetTokenAsync(CancellationToken),
                (TokenResult token) => new Ply<LicenseSource>(LicenseSource.NewToken(token)));
    }

    [Serializable]
    internal sealed class RefreshLicenseSourceFlow : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal RefreshLicenseSourceFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0) =>
            LicenseWorkflows2.AwaitThen(Provider.RefreshTokenAsync(CancellationToken),
                (TokenResult token) => new Ply<LicenseSource>(LicenseSource.NewToken(token)));
    }

    [Serializable]
    internal sealed class PreviewLicenseSourceFlow : FSharpFunc<Unit, Ply<LicensePreviewSource>>
    {
        public LicenseProvider2 Provider;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal PreviewLicenseSourceFlow(LicenseProvider2 provider, CancellationToken cancellationToken)
        {
            Provider = provider;
            CancellationToken = cancellationToken;
        }

        public override Ply<LicensePreviewSource> Invoke(Unit unitVar0) =>
            LicenseWorkflows2.AwaitThen(Provider.PreviewTokenAsync(CancellationToken),
                (TokenPreviewResult preview) => new Ply<LicensePreviewSource>(LicensePreviewSource.NewToken(preview)));
    }
}
