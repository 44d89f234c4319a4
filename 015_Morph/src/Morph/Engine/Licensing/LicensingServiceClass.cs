/*
 * Resolves which license applies to the running application and tells subscribers when that result
 * is refreshed. LicensingServiceClass holds the current configuration, the license source resolved
 * from it and a context that pairs that source with environment information. Its async members
 * hand their work to closure objects and run them as tasks, and they return that context together
 * with a result meant for clients. ResolveLicenseSourceAsync turns a configuration into a source,
 * and the server-lease case goes through LicenseTokenProvider. An optional timer calls
 * OnTimerTick, which resolves the license again and raises LicenseRefreshed.
 */
using DemoLicense;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Licensing;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Types;
using Morph.DataServices;
using Morph.Engine.Licensing.Requests;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Morph.FSContracts.LicensingTypes.Requests;
using Morph.FSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Ply;
using Ply.Compatibility;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Type = System.Type;

namespace Morph.Engine.Licensing
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    sealed partial class LicenseTokenProvider : IDisposable
	{
        /// <summary>
        /// Server API client that the provider owns; Dispose releases it through its
        /// MorphServerApiClient base type.
        /// </summary>
        internal ExtendedMorphServerApiClient client;

        internal DesktopEnvironmentInfo desktopEnvInfo;

        internal TokenCache tokenCache;

        [CompilationArgumentCounts(new int[]
		{
			1,
			1
		})]
        internal Task<LicenseSource> GetLicenseSourceAsync(CancellationToken cancellationToken, bool forceRefresh)
		{
			// The closure captures this provider, the token and forceRefresh, and runs as a task;
			// it is the only way this class produces a LicenseSource.
			return TplPrimitives.runAsTask<LicenseSource>(new LicenseTokenProvider.GetLicenseSourceClosure(this, cancellationToken, forceRefresh));
		}

		void IDisposable.Dispose()
		{
			((MorphServerApiClient)this.client).Dispose();
		}

		internal Task<TokenResult> GetTokenAsync(CancellationToken cancellationToken)
		{
			// Same closure-as-task pattern as GetLicenseSourceAsync, but it yields a TokenResult
			// rather than a full LicenseSource.
			return TplPrimitives.runAsTask<TokenResult>(new LicenseTokenProvider.GetTokenClosure(this, cancellationToken));
		}
	}
}

namespace Morph.Engine.Licensing
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class LicensingServiceClass : IDisposable
	{
		internal EnvironmentInfo environmentInfo;

		/// <summary>
		/// Reference cell back to this instance, used by OnTimerTick as the receiver and as the
		/// event sender; CheckThis fails if it is still empty.
		/// </summary>
		internal FSharpRef<LicensingServiceClass> self;

		internal LicenseConfiguration Configuration;

		/// <summary>
		/// CurrentLicenseSource and CurrentLicenseContext are written together by SetLicenseSource
		/// so the context always wraps the current source.
		/// </summary>
		internal LicenseSource CurrentLicenseSource;

		internal LicenseContext CurrentLicenseContext;

		internal FSharpEvent<EventHandler<ValueTuple<LicenseContext, LicenseResultForClients>>, ValueTuple<LicenseContext, LicenseResultForClients>> LicenseRefreshedEvent;

		/// <summary>
		/// None until a timer is created; Dispose disposes it only when it holds Some.
		/// </summary>
		internal FSharpOption<Timer> Timer;

		/// <summary>
		/// Initialization guard: members that read it with Volatile.Read call FailInit while it is
		/// below 1, so they cannot run on a half-built instance.
		/// </summary>
		internal int initCount;

		public event EventHandler<ValueTuple<LicenseContext, LicenseResultForClients>> LicenseRefreshed
		{
			add
			{
				// Subscribing or unsubscribing before initialization completes fails instead of
				// touching an unset event field.
				if (Volatile.Read(ref this.initCount) < 1)
				{
					LanguagePrimitives.IntrinsicFunctions.FailInit();
				}
				((IDelegateEvent<EventHandler<ValueTuple<LicenseContext, LicenseResultForClients>>>)this.LicenseRefreshedEvent.Publish).AddHandler(value);
			}
			remove
			{
				if (Volatile.Read(ref this.initCount) < 1)
				{
					LanguagePrimitives.IntrinsicFunctions.FailInit();
				}
				((IDelegateEvent<EventHandler<ValueTuple<LicenseContext, LicenseResultForClients>>>)this.LicenseRefreshedEvent.Publish).RemoveHandler(value);
			}
		}

		/// <summary>
		/// Returns a Result, so a failed lookup comes back as an Error value instead of a thrown
		/// exception.
		/// </summary>
		internal Task<FSharpResult<LicenseFeatures, Error>> GetLicenseFeaturesAsync(CancellationToken cancellationToken)
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			return TplPrimitives.runAsTask<FSharpResult<LicenseFeatures, Error>>(new LicensingServiceClass.GetLicenseFeaturesClosure(this, cancellationToken));
		}

		/// <summary>
		/// Resolves the license for the current configuration; OnTimerTick calls this same method
		/// on each tick.
		/// </summary>
		public Task<Tuple<LicenseContext, LicenseResultForClients>> ResolveLicenseForClientsAsync(CancellationToken cancellationToken)
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			return TplPrimitives.runAsTask<Tuple<LicenseContext, LicenseResultForClients>>(new LicensingServiceClass.ResolveLicenseForClientsClosure(this, cancellationToken));
		}

		/// <summary>
		/// Takes the new configuration and returns the context and client result produced with it.
		/// </summary>
		public Task<Tuple<LicenseContext, LicenseResultForClients>> ChangeConfigurationAsync(LicenseConfiguration newConfiguration, CancellationToken cancellationToken)
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			return TplPrimitives.runAsTask<Tuple<LicenseContext, LicenseResultForClients>>(new LicensingServiceClass.ChangeConfigurationClosure(this, newConfiguration, cancellationToken));
		}

		/// <summary>
		/// Mirrors ChangeConfigurationAsync but returns the pair in the opposite order, result
		/// first and context second.
		/// </summary>
		public Task<Tuple<LicenseResultForClients, LicenseContext>> PreviewLicenseResult(LicenseConfiguration newConfiguration, CancellationToken cancellationToken)
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			return TplPrimitives.runAsTask<Tuple<LicenseResultForClients, LicenseContext>>(new LicensingServiceClass.PreviewLicenseResultClosure(this, newConfiguration, cancellationToken));
		}

		internal FSharpOption<string> GetKeyFilePath()
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			LicenseConfiguration configuration = this.Configuration;
			// Tag 1 is the KeyFilePath case, the same tag ResolveLicenseSourceAsync reads from a
			// file.
			bool flag = configuration.Tag == 1;
			FSharpOption<string> result;
			if (flag)
			{
				LicenseConfiguration.KeyFilePath keyFilePath = (LicenseConfiguration.KeyFilePath)configuration;
				string item = keyFilePath.Item;
				result = FSharpOption<string>.Some(item);
			}
			else
			{
				// A null FSharpOption is None, so any configuration that is not a key file path
				// reports no path.
				result = null;
			}

			return result;
			
		}

		void IDisposable.Dispose()
		{
			if (Volatile.Read(ref this.initCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}
			// Only the timer is released here; the class holds no other disposable field.
			FSharpOption<Timer> timer = this.Timer;
			bool flag = timer == null;
			if (!flag)
			{
				FSharpOption<Timer> option = timer;
				option.Value.Dispose();
			}
		}

		[CompilationArgumentCounts(new int[]
		{
			1,
			1,
			1,
			1
		})]
		internal static Task<LicenseSource> ResolveLicenseSourceAsync(LicenseConfiguration configuration, EnvironmentInfo environment, bool forceRefresh, CancellationToken cancellationToken)
		{
			// Every case except the server lease completes synchronously through Task.FromResult,
			// and unknown tags fall back to NoLicense like tag 0.
			switch (configuration.Tag)
			{
			case 0:
				return Task.FromResult<LicenseSource>(LicenseSource.NoLicense);
			case 1:
			{
				LicenseConfiguration.KeyFilePath keyFilePath = (LicenseConfiguration.KeyFilePath)configuration;
				string item = keyFilePath.Item;
				// The key file is read right away, so the file is loaded on this call rather than
				// when the task is awaited.
				return Task.FromResult<LicenseSource>(LicenseSource.NewKeyFile(LicensingUtil.LoadLicenseFromFile(item)));
			}
			case 2:
			{
				LicenseConfiguration.KeyFileContent keyFileContent = (LicenseConfiguration.KeyFileContent)configuration;
				string item = keyFileContent.Item;
				// Inline key content has no file behind it, so the placeholder "not available"
				// fills the path slot of the KeyFile pair.
				return Task.FromResult<LicenseSource>(LicenseSource.NewKeyFile(new ValueTuple<string, KeyFileResult>("not available", KeyFileResult.NewKeyData(item))));
			}
			case 3:
			{
				LicenseConfiguration.LeaseFromServer leaseFromServer = (LicenseConfiguration.LeaseFromServer)configuration;
				Func<string> item2 = leaseFromServer.Item;
				// The delegate is called on each resolution, so the server address it supplies is
				// read again every time.
				string text = item2.Invoke();
				// A null address cannot reach a server, so the else branch returns a
				// ServerLinkError token result in place of a provider call.
				bool flag3 = text != null;
				if (flag3)
				{
					// forceRefresh is passed through to the provider, so a caller can ask it to
					// skip any cached result.
					return new LicenseTokenProvider(text, environment).GetLicenseSourceAsync(cancellationToken, forceRefresh);
				}
				return Task.FromResult<LicenseSource>(LicenseSource.NewToken(TokenResult.NewTokenError(TokenRetrievalError.ServerLinkError)));
			}
			default:
				return Task.FromResult<LicenseSource>(LicenseSource.NoLicense);
			}
		}

		internal void SetLicenseSource(LicenseSource licenseSource)
		{
			this.CurrentLicenseSource = licenseSource;
			// Rebuilds the context from the new source and the fixed environmentInfo, so callers
			// never see an old context with a new source.
			this.CurrentLicenseContext = LicenseContext.NewLicenseContext(new ValueTuple<LicenseSource, EnvironmentInfo>(licenseSource, this.environmentInfo));
		}

		internal PrivateTypes.LicenseResultInternal GetFreeTrialLicenseResult()
		{
			// Trial information is read through a RegistryStorage created for each call, with the
			// current context as input.
			return DemoLicenseRequests.getFreeTrialInformation(this.CurrentLicenseContext, new RegistryStorage());
		}

		internal Task<PrivateTypes.LicenseResultInternal> RefreshFreeTrialAsync(CancellationToken cancellationToken)
		{
			return TplPrimitives.runAsTask<PrivateTypes.LicenseResultInternal>(new LicensingServiceClass.RefreshFreeTrialClosure(this, cancellationToken));
		}

		internal void OnTimerTick(object state)
		{
			// Blocks the timer thread until resolution finishes; GetResult rethrows any exception
			// from the task here.
			TaskAwaiter<Tuple<LicenseContext, LicenseResultForClients>> awaiter = LanguagePrimitives.IntrinsicFunctions.CheckThis<LicensingServiceClass>(this.self.contents).ResolveLicenseForClientsAsync(CancellationToken.None).GetAwaiter();
			Tuple<LicenseContext, LicenseResultForClients> result = awaiter.GetResult();
			// The event sender is the instance from self, and the Tuple result is turned into the
			// ValueTuple that handlers expect.
			this.LicenseRefreshedEvent.Trigger(LanguagePrimitives.IntrinsicFunctions.CheckThis<LicensingServiceClass>(this.self.contents), result.ToValueTuple());
		}
	}
}
