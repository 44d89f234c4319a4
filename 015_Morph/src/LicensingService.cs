/*
 * Tracks and evaluates the product license for the engine and its clients. The current license
 * source is kept in a field and re-evaluated against the environment whenever it is needed. That
 * evaluation yields either an engine license or an error, or a client-facing result. Each async
 * operation runs as a continuation object that calls back into the internal helpers here. A timer
 * refresh fetches a fresh license from the provider, stores its source and raises LicenseUpdated.
 * Disposal stops the timer first, then disposes the provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Catalog;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;
using Ply;
using Error = Morph.CSContracts.Errors.Error;

internal sealed partial class LicensingService : LicensingServiceBase
{
    private readonly EnvironmentInfo environment;

    private readonly LicenseConfiguration licenseConfiguration;

    private readonly ILicenseProvider licenseProvider;

    /// <summary>
    /// Written only by PublishLicenseRefresh; read by TryGetCurrentLicense and, through it, by
    /// GetFeatureToken.
    /// </summary>
    private LicenseSource currentLicenseSource;

    /// <summary>
    /// Each payload pairs the license context with the result shown to clients, built by
    /// BuildLicenseResult.
    /// </summary>
    private readonly FSharpEvent<LicenseRefreshedDelegate, ValueTuple<LicenseContext, LicenseResultForClients>> licenseUpdatedEvent;

    /// <summary>
    /// An F# option, where None is stored as null, meaning no periodic refresh.
    /// </summary>
    private readonly FSharpOption<Timer> refreshTimer;

    void IDisposable.Dispose()
    {
        // An F# None is null at runtime, so this check skips the timer when none was configured.
        if (refreshTimer != null)
        {
            refreshTimer.Value.Dispose();
        }
        DisposeLicenseProvider();
    }

    event LicenseRefreshedDelegate ILicensingService.LicenseUpdated
    {
        // Handlers attach to the F# event's published side, and PublishLicenseRefresh's Trigger
        // calls them.
        add { licenseUpdatedEvent.Publish.AddHandler(value); }
        remove { licenseUpdatedEvent.Publish.RemoveHandler(value); }
    }

    Task<FSharpResult<EngineLicense, Error>> LicensingServiceBase.ResolveLicenseForEngineAsync(CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.ResolveLicenseForEngineContinuation(this, cancellationToken));
    }

    Task<ValueTuple<LicenseContext, LicenseResultForClients>> ILicensingService.ResolveCurrentLicenseInfoAsync(CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.ResolveCurrentLicenseInfoContinuation(this, cancellationToken));
    }

    Task<ValueTuple<LicenseContext, LicenseResultForClients>> ILicensingService.ChangeConfigurationAsync(LicenseConfiguration config, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.ChangeConfigurationContinuation(this, config, cancellationToken));
    }

    Task<ValueTuple<LicenseContext, LicenseResultForClients>> ILicensingService.PreviewLicenseInfoAsync(LicenseConfiguration config, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.PreviewLicenseInfoContinuation(this, config, cancellationToken));
    }

    Task<ValueTuple<LicenseContext, LicenseResultForClients>> ILicensingService.PreviewRefreshedLicenseInfoAsync(LicenseConfiguration config, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.PreviewRefreshedLicenseInfoContinuation(this, config, cancellationToken));
    }

    /// <summary>
    /// Returns Some(path) only for a key-file configuration. Every other configuration returns
    /// null, the F# None.
    /// </summary>
    FSharpOption<string> LicensingServiceBase.GetLicenseKeyFilePath()
    {
        if (licenseConfiguration is LicenseConfiguration.KeyFilePath keyFilePath)
        {
            return FSharpOption<string>.Some(keyFilePath.Item);
        }
        return null;
    }

    /// <summary>
    /// The token request uses version 1. It carries the license token only when the current license
    /// came from a token with data; otherwise it carries None. It also carries the desktop user's
    /// domain and account names.
    /// </summary>
    string IFeatureTokenProvider.GetFeatureToken()
    {
        FSharpOption<Tuple<LicenseSource, LicenseState>> currentLicense = TryGetCurrentLicense();
        FSharpOption<string> featureToken = null;
        if (currentLicense != null
            && currentLicense.Value.Item1 is LicenseSource.Token tokenSource
            && tokenSource.Item is TokenResult.TokenData tokenData)
        {
            featureToken = FSharpOption<string>.Some(tokenData.Item);
        }

        // Any environment that is not Desktop goes to Helper.systemfail instead of yielding a user
        // identity.
        DesktopEnvironmentInfo userId = environment is EnvironmentInfo.Desktop desktopInfo
            ? desktopInfo.Item
            : Helper.systemfail<DesktopEnvironmentInfo>("Should't use this properly with cloud yet");

        return FeatureTokenProvider.CreateFeatureToken(new FeatureTokenRequest(1, featureToken, userId.DomainName, userId.AccountName));
    }

    /// <summary>
    /// Pairs the source with this service's environment and evaluates it against a new demo license
    /// storage on each call.
    /// </summary>
    internal LicenseState ResolveLicenseState(LicenseSource source)
    {
        return LicenseEvaluator.Evaluate(
            LicenseContext.NewLicenseContext(new ValueTuple<LicenseSource, EnvironmentInfo>(source, environment)),
            new LicenseStorageTypes.DemoLicenseStorage());
    }

    internal Task<Tuple<LicenseSource, LicenseState>> ResolveLicenseStateAsync(CancellationToken cancellationToken, ILicenseProvider provider)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.ResolveLicenseStateContinuation(this, cancellationToken, provider));
    }

    internal Task<Tuple<LicenseSource, LicenseState>> FetchRefreshedLicenseAsync(CancellationToken cancellationToken, ILicenseProvider provider)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.RefreshLicenseStateContinuation(this, cancellationToken, provider));
    }

    internal Task<Tuple<LicenseSource, LicenseState>> ResolveFallbackLicenseAsync(CancellationToken cancellationToken, ILicenseProvider provider)
    {
        return TplPrimitives.runAsTask(new LicensingContinuations.FallbackLicenseStateContinuation(this, cancellationToken, provider));
    }

    /// <summary>
    /// Re-evaluates the stored source on every call instead of caching it. A NoLicenseState result
    /// becomes None (null), and any other state is returned together with its source.
    /// </summary>
    internal FSharpOption<Tuple<LicenseSource, LicenseState>> TryGetCurrentLicense()
    {
        LicenseState state = ResolveLicenseState(currentLicenseSource);
        if (state is LicenseState.NoLicenseState)
        {
            return null;
        }
        LicenseSource source = currentLicenseSource;
        return FSharpOption<Tuple<LicenseSource, LicenseState>>.Some(new Tuple<LicenseSource, LicenseState>(source, state));
    }

    /// <summary>
    /// The state is checked in the same source and environment context. On failure, the context is
    /// used to map the failure into an Error. Any other result is treated as success, and its
    /// License is returned as Ok.
    /// </summary>
    internal FSharpResult<EngineLicense, Error> ValidateLicenseState(LicenseSource source, LicenseState state)
    {
        LicenseContext context = LicenseContext.NewLicenseContext(new ValueTuple<LicenseSource, EnvironmentInfo>(source, environment));
        LicenseCheckResult checkResult = state.Check(context);
        if (checkResult is LicenseCheckResult.LicenseCheckFailure failure)
        {
            return FSharpResult<EngineLicense, Error>.NewError(LicensingHelpers.GetLicenseError(failure.Error, context));
        }
        LicenseCheckResult.LicenseCheckSuccess success = (LicenseCheckResult.LicenseCheckSuccess)checkResult;
        return FSharpResult<EngineLicense, Error>.NewOk(success.License);
    }

    internal ValueTuple<LicenseContext, LicenseResultForClients> BuildLicenseResult(LicenseSource source, LicenseState state)
    {
        LicenseContext context = LicenseContext.NewLicenseContext(new ValueTuple<LicenseSource, EnvironmentInfo>(source, environment));
        return new ValueTuple<LicenseContext, LicenseResultForClients>(context, state.ToClientResult(context));
    }

    /// <summary>
    /// The field is updated before the event fires, so handlers that call TryGetCurrentLicense see
    /// the new source.
    /// </summary>
    internal void PublishLicenseRefresh(LicenseSource source, LicenseState state)
    {
        currentLicenseSource = source;
        licenseUpdatedEvent.Trigger(this, BuildLicenseResult(source, state));
    }

    /// <summary>
    /// Runs on a timer thread. It blocks until the refresh finishes, with no cancellation, then
    /// stores and publishes the new license.
    /// </summary>
    internal void RefreshLicenseOnTimer(object state)
    {
        Tuple<LicenseSource, LicenseState> refreshed = FetchRefreshedLicenseAsync(CancellationToken.None, licenseProvider).GetAwaiter().GetResult();
        PublishLicenseRefresh(refreshed.Item1, refreshed.Item2);
    }

    /// <summary>
    /// The provider is disposed only when it implements IDisposable.
    /// </summary>
    internal void DisposeLicenseProvider()
    {
        if (licenseProvider is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
}
