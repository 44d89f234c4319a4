// The interface members of the licensing service (its state: src/LicensingService.State.cs), which stood
// in ImapSync.cs beside the e-mail code, moved here unchanged.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Network;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;

[System.Serializable]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal sealed partial class LicensingService : IEngineLicensingService
{
	void IDisposable.Dispose()
	{
		// Every member first checks initializationState; a value below 1 means the instance is
		// still being built, so the call fails through FailInit instead of reading fields that are
		// not yet assigned.
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		// The timer is optional: when refreshTimer is None (null here) there is nothing to stop,
		// and only the provider is released.
		FSharpOption<Timer> timer = refreshTimer;
		FSharpOption<Timer> activeTimer;
		if ((object)timer != null)
		{
			activeTimer = timer;
			activeTimer.Value.Dispose();
		}
		// The provider is released after the timer, so a later tick has no timer left to start it
		// on a disposed provider.
		DisposeProvider();
	}

	event LicenseRefreshedDelegate ILicensingService.LicenseUpdated
	{
		add
		{
			// Handlers are attached to the published F# event; adding or removing before
			// initialization completes fails rather than being silently lost.
			if (Volatile.Read(ref initializationState) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			((IDelegateEvent<LicenseRefreshedDelegate>)licenseUpdatedEvent.Publish).AddHandler(value);
		}
		remove
		{
			if (Volatile.Read(ref initializationState) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			((IDelegateEvent<LicenseRefreshedDelegate>)licenseUpdatedEvent.Publish).RemoveHandler(value);
		}
	}

	Task<FSharpResult<LicenseFeatures, Error>> IEngineLicensingService.ResolveLicenseForEngineAsync(System.Threading.CancellationToken cancellationToken)
	{
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		// Runs the engine-facing resolution as a Ply task; the outcome is a Result, so licence
		// failures arrive as Error values rather than exceptions from this call.
		return Ply.TplPrimitives.runAsTask<FSharpResult<LicenseFeatures, Error>>(new LicenseWorkflows2.ValidationResultComputation(this, cancellationToken));
	}

	Task<ValueTuple<EnvironmentInfo, LicenseResultForClients>> ILicensingService.ResolveCurrentLicenseInfoAsync(System.Threading.CancellationToken cancellationToken)
	{
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		return Ply.TplPrimitives.runAsTask<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(new LicenseWorkflows2.EnvironmentResultComputation(this, cancellationToken));
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<ValueTuple<EnvironmentInfo, LicenseResultForClients>> ILicensingService.ChangeConfigurationAsync(LicenseConfiguration newConfiguration, System.Threading.CancellationToken cancellationToken)
	{
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		return Ply.TplPrimitives.runAsTask<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(new LicenseWorkflows2.ConfigLicenseRefresh(this, newConfiguration, cancellationToken));
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<ValueTuple<EnvironmentInfo, LicenseResultForClients>> ILicensingService.PreviewLicenseInfoAsync(LicenseConfiguration previewConfiguration, System.Threading.CancellationToken cancellationToken)
	{
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		return Ply.TplPrimitives.runAsTask<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(new LicenseWorkflows2.LicenseConfigEvaluation(this, previewConfiguration, cancellationToken));
	}

	FSharpOption<string> IEngineLicensingService.GetLicenseKeyFilePath()
	{
		if (Volatile.Read(ref initializationState) < 1)
		{
			LanguagePrimitives.IntrinsicFunctions.FailInit();
		}
		// The configuration is read once into a local, so the type test and the returned path come
		// from the same value even if the field is replaced concurrently.
		LicenseConfiguration currentConfiguration = configuration;
		// Only a KeyFilePath configuration has a file path; every other configuration case yields
		// None (null).
		if (currentConfiguration is LicenseConfiguration.KeyFilePath keyFilePath)
		{
			return FSharpOption<string>.Some(keyFilePath.Item);
		}
		return null;
	}

	/// <summary>
	/// Always evaluates against the environment captured by this service and the default storage,
	/// so two calls with the same source differ only if that storage changed between them.
	/// </summary>
	internal LicenseResult BuildLicenseState(LicenseSource source)
	{
		return LicenseChecker.EvaluateLicenseWithDefaultStorage(LicenseContext.NewLicenseContext(new ValueTuple<LicenseSource, EnvironmentInfo>(source, environmentInfo)));
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	internal Task<Tuple<LicenseSource, LicenseResult>> LoadLicenseAsync(System.Threading.CancellationToken cancellationToken, ILicenseProvider provider)
	{
		return Ply.TplPrimitives.runAsTask<Tuple<LicenseSource, LicenseResult>>(new LicenseWorkflows2.ProviderFallbackComputation(this, cancellationToken, provider));
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	internal Task<Tuple<LicenseSource, LicenseResult>> ValidateLicenseAsync(System.Threading.CancellationToken cancellationToken, ILicenseProvider provider)
	{
		return Ply.TplPrimitives.runAsTask<Tuple<LicenseSource, LicenseResult>>(new LicenseWorkflows2.ProviderLicenseComputation(this, cancellationToken, provider));
	}

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	internal Task<Tuple<LicenseSource, LicenseResult>> RefreshLicenseAsync(System.Threading.CancellationToken cancellationToken, ILicenseProvider provider)
	{
		return Ply.TplPrimitives.runAsTask<Tuple<LicenseSource, LicenseResult>>(new LicenseWorkflows2.ProviderComputation(this, cancellationToken, provider));
	}

	/// <summary>
	/// Recomputes the state from the stored licenseSource on every call instead of caching it; an
	/// Unlicensed result is reported as None so callers can fall back to loading from the provider.
	/// </summary>
	internal FSharpOption<Tuple<LicenseSource, LicenseResult>> TryGetCurrentLicense()
	{
		LicenseResult result = BuildLicenseState(licenseSource);
		if (!(result is LicenseResult.Unlicensed))
		{
			// The field is read again here; if PublishLicenseUpdate swaps it in between, the
			// returned source can differ from the one the result was built from.
			LicenseSource source = licenseSource;
			return FSharpOption<Tuple<LicenseSource, LicenseResult>>.Some(new Tuple<LicenseSource, LicenseResult>(source, result));
		}
		return null;
	}

	/// <summary>
	/// Maps an evaluated licence to the engine contract: an EmptyLicense outcome becomes an Error
	/// built from its LicenseError, and any other outcome is cast to FeatureLicense.
	/// </summary>
	internal FSharpResult<LicenseFeatures, Error> ToLicenseResult(LicenseSource source, LicenseResult result)
	{
		LicenseOutcome outcome = result.GetOutcome(environmentInfo);
		LicenseOutcome.FeatureLicense featureLicense;
		var emptyLicense = outcome as LicenseOutcome.EmptyLicense;
		if (emptyLicense == null)
		{
			// The cast assumes FeatureLicense is the only outcome other than EmptyLicense; a new
			// outcome case would throw InvalidCastException here.
			featureLicense = (LicenseOutcome.FeatureLicense)outcome;
			return FSharpResult<LicenseFeatures, Error>.NewOk(featureLicense.Features);
		}
		LicenseError licenseError = emptyLicense.Error;
		// Named in full: a namespace LicensingHelpers (src/LicensingHelpers) stands in the global namespace too.
		return FSharpResult<LicenseFeatures, Error>.NewError(Morph.Engine.Licensing.LicensingHelpers.GetLicenseError(licenseError, environmentInfo));
	}

	/// <summary>
	/// Pairs the service environment with the client view of the result; the source argument is not
	/// used in building it.
	/// </summary>
	internal ValueTuple<EnvironmentInfo, LicenseResultForClients> BuildClientLicenseInfo(LicenseSource source, LicenseResult result)
	{
		return new ValueTuple<EnvironmentInfo, LicenseResultForClients>(environmentInfo, result.ToClientResult(environmentInfo));
	}

	/// <summary>
	/// Stores the new source before raising the event, so handlers that query the service see the
	/// licence they are being told about.
	/// </summary>
	internal void PublishLicenseUpdate(LicenseSource source, LicenseResult result)
	{
		licenseSource = source;
		// The sender is the instance held in selfReference; CheckThis fails if that reference is
		// still unset, which happens when this runs during construction.
		licenseUpdatedEvent.Trigger(LanguagePrimitives.IntrinsicFunctions.CheckThis<LicensingService>(selfReference.contents), BuildClientLicenseInfo(source, result));
	}

	/// <summary>
	/// Timer callback: it blocks on the validation task with no cancellation, so a slow provider
	/// holds a thread-pool thread for the whole check. An exception from validation escapes the
	/// callback on that thread.
	/// </summary>
	internal void RefreshLicenseOnTick(object state)
	{
		Tuple<LicenseSource, LicenseResult> refreshed;
		TaskAwaiter<Tuple<LicenseSource, LicenseResult>> awaiter = ValidateLicenseAsync(CancellationToken.None, licenseProvider).GetAwaiter();
		refreshed = awaiter.GetResult();
		LicenseSource source = refreshed.Item1;
		LicenseResult result = refreshed.Item2;
		// Listeners are notified after every tick, even when the licence is unchanged.
		PublishLicenseUpdate(source, result);
	}

	/// <summary>
	/// Providers need not be disposable; only those implementing IDisposable are released.
	/// </summary>
	internal void DisposeProvider()
	{
		ILicenseProvider provider = licenseProvider;
		var disposable = provider as IDisposable;
		if (disposable != null)
		{
			disposable.Dispose();
		}
	}
}
