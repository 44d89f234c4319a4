using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Network;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class LicenseStorage
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	internal sealed class StoredLicense
	{
		internal Signing.RestrictionSet Payload;
		internal bool IsActive;
		internal CustomerInfo Customer;
	}
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IMessageFetcher<TMessageId>
{
	/// <summary>
	/// Returns None when the message cannot be fetched, instead of throwing.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpOption<FetchedMessage>> FetchMessageAsync(TMessageId messageId, CancellationToken cancellationToken);

	[CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
	Task<FSharpOption<Tuple<FetchedMessage, string[]>>> FetchMessageAndStoreAttachmentsAsync(TMessageId messageId, string attachmentsPath, bool includeInline, CancellationToken cancellationToken);

	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task<bool> CheckMessageHasAttachments(TMessageId messageId, bool includeInline, CancellationToken cancellationToken);

	/// <summary>
	/// Called once with the whole batch after fetching, so per-batch work (such as changing read
	/// state) can run in one pass.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task AfterFetchAsync(TMessageId[] messageIds, AfterFetchContext context, CancellationToken cancellationToken);
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IMessagesFinder<TFolder, TMessageId>
{
	/// <summary>
	/// When false, callers must apply the attachments filter themselves, for example through
	/// CheckMessageHasAttachments on the fetcher.
	/// </summary>
	bool SupportAttachmentsFilter { get; }

	[CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
	Task<TMessageId[]> FindMessages(TFolder folder, MessagesFilter filter, MessagesSearchMode searchMode, CancellationToken cancellationToken);

	[CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
	Task<Tuple<TMessageId, DateTime>[]> FindMessagesWithReceivedDate(TFolder folder, MessagesFilter filter, AttachmentsFilter attachmentsFilter, IMessageFetcher<TMessageId> fetcher, MessagesSearchMode searchMode, CancellationToken cancellationToken);

	string MessageIdToString(TMessageId messageId);

	DateTime GetCurrentTime();
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IMessagesService<TFolder, TMessage>
{
	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task<FSharpResult<TMessage, Exception>[]> FindExistingMessages(CancellationToken cancellationToken, TFolder folder, string[] messageIds);

	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task<FSharpResult<TMessage, Exception>> MoveToFolderAsync(CancellationToken cancellationToken, TFolder folder, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<Unit, Exception>> MarkAsReadAsync(CancellationToken cancellationToken, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<Unit, Exception>> MarkAsUnreadAsync(CancellationToken cancellationToken, TMessage message);

	string MessageIdToString(TMessage message);
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface ILicenseProviderFactory
{
	ILicenseProvider CreateProvider(LicenseConfiguration configuration);
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IEngineLicensingService : ILicensingService
{
	Task<FSharpResult<LicenseFeatures, Error>> ResolveLicenseForEngineAsync(CancellationToken cancellationToken);

	FSharpOption<string> GetLicenseKeyFilePath();
}

[Microsoft.FSharp.Core.InterfaceAttribute]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IFoldersService<TFolder>
{
	Task<IList<TFolder>> GetAllFolders(CancellationToken cancellationToken);

	Task<FSharpOption<TFolder>> FindFolderByName(CancellationToken cancellationToken, string folderName);

	/// <summary>
	/// Unlike FindFolderByName, this returns the folder itself and has no None case for a missing
	/// name.
	/// </summary>
	Task<TFolder> GetFolderByName(CancellationToken cancellationToken, string folderName);

	Task<TFolder> GetFolderByDefinition(CancellationToken cancellationToken, EmailFolderDefinition definition);

	Task<TFolder> GetInboxFolder(CancellationToken cancellationToken);
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface ITokenStore
{
	/// <summary>
	/// Returns whether the write succeeded; ReadToken gives None when no token is stored.
	/// </summary>
	bool WriteToken(string token);

	FSharpOption<string> ReadToken();
}

[Microsoft.FSharp.Core.InterfaceAttribute]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IEmailServiceFactory<TFolder, TMessageId, TMessage> : IDisposable
{
	IFoldersService<TFolder> CreateFoldersService();

	IMessagesFinder<TFolder, TMessageId> CreateMessagesFinder();

	IMessageFetcher<TMessageId> CreateMessagesFetcher();

	IMessagesService<TFolder, TMessage> CreateMessagesService();
}

namespace Morph.Engine.Email
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum MessageFailureHandling
	{
		/// <summary>
		/// Warn is 0, so default(MessageFailureHandling) is Warn.
		/// </summary>
		Warn = 0,
		Result = 1,
		Fail = 2
	}
}

namespace Morph.Engine.Email.Interfaces
{
	[Microsoft.FSharp.Core.InterfaceAttribute]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface IEmailCursorService
	{
		[CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
		Task<FetchByCursorResult> FetchInitialState(System.Threading.CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters filters, TimeSpan timeout);

		[CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
		Task<FetchByCursorResult> FetchNewMessages(System.Threading.CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters filters, DateTime since, TimeSpan timeout);
	}

	[Microsoft.FSharp.Core.InterfaceAttribute]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface IEmailFolderNamesService
	{
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<System.Collections.Generic.IList<string>> GetAllFolderNames(System.Threading.CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector);

		[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
		Task<bool> IsFolderExists(System.Threading.CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, string folderName);
	}

	[Microsoft.FSharp.Core.InterfaceAttribute]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface IProviderFolderNamesService
	{
		Task<System.Collections.Generic.IList<string>> GetAllFolderNames(System.Threading.CancellationToken cancellationToken);

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<bool> IsFolderExists(System.Threading.CancellationToken cancellationToken, string folderName);
	}
}

namespace Morph.Engine.Licensing
{
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface ILicensingService : IDisposable
	{
		event LicenseRefreshedDelegate LicenseUpdated;

		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> ResolveCurrentLicenseInfoAsync(System.Threading.CancellationToken cancellationToken);

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> PreviewLicenseInfoAsync(LicenseConfiguration configuration, System.Threading.CancellationToken cancellationToken);

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> ChangeConfigurationAsync(LicenseConfiguration configuration, System.Threading.CancellationToken cancellationToken);
	}

	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public delegate void LicenseRefreshedDelegate(object sender, ValueTuple<EnvironmentInfo, Types.LicenseResultForClients> licenseInfo);
}

namespace Morph.Engine.Licensing.Types
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum AdvancedSpacesServerType
	{
		/// <summary>
		/// Team is 0, so default(AdvancedSpacesServerType) is Team.
		/// </summary>
		Team = 0,
		Enterprise = 1,
		Basic = 2
	}

	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum DynamicLicenseType
	{
		/// <summary>
		/// The numeric values do not follow declaration order: Professional is 0 and Viewer is 1,
		/// so default(DynamicLicenseType) is Professional.
		/// </summary>
		Viewer = 1,
		Professional = 0
	}

	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface IDemoLicenseDataStorage
	{
		FSharpOption<Tuple<string, int>> Read();

		void Write(Tuple<string, int> data);
	}
}

internal static partial class ImapContinuations
{
	[System.Serializable]
	internal sealed partial class ConnectImapStep : FSharpFunc<Unit, Ply.Ply<ImapFolderSource>>
	{
		[DebuggerNonUserCode]
		internal ConnectImapStep(CancellationToken cancellationToken, EmailFolderDefinition folder, TaskAwaiter<ImapClient> clientAwaiter)
		{
			this.cancellationToken = cancellationToken;
			this.folder = folder;
			this.clientAwaiter = clientAwaiter;
		}
	}

	[System.Serializable]
	internal sealed partial class ValidateCertificateStep : FSharpFunc<Unit, Ply.Ply<ImapFolderSource>>
	{
		[DebuggerNonUserCode]
		internal ValidateCertificateStep(CancellationToken cancellationToken, ISslCertificateValidator certificateValidator, IImapDataConnector imapConnector, EmailFolderDefinition folder)
		{
			this.cancellationToken = cancellationToken;
			this.certificateValidator = certificateValidator;
			this.imapConnector = imapConnector;
			this.folder = folder;
		}
	}

	[System.Serializable]
	internal sealed partial class OpenFolderStep : FSharpFunc<Unit, Ply.Ply<ImapFolderSource>>
	{
		[DebuggerNonUserCode]
		internal OpenFolderStep(CancellationToken cancellationToken, ImapClient imapClient, ImapFolderProvider session, TaskAwaiter<ImapFolder> folderAwaiter)
		{
			this.cancellationToken = cancellationToken;
			this.imapClient = imapClient;
			this.session = session;
			this.folderAwaiter = folderAwaiter;
		}
	}

	[System.Serializable]
	internal sealed partial class CheckFolderAccessStep : FSharpFunc<Unit, Ply.Ply<ImapFolderSource>>
	{
		[DebuggerNonUserCode]
		internal CheckFolderAccessStep(ImapClient imapClient, ImapFolderProvider session, ImapFolder imapFolder, TaskAwaiter<FolderAccess> accessAwaiter)
		{
			this.imapClient = imapClient;
			this.session = session;
			this.imapFolder = imapFolder;
			this.accessAwaiter = accessAwaiter;
		}
	}
}

[System.Serializable]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal sealed partial class GmailEmailServiceFactory : IEmailServiceFactory<GmLabel, GmailMessageIdentity, string>
{
	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	internal static Task<GmailEmailServiceFactory> CreateAsync(System.Threading.CancellationToken cancellationToken, GmailDataConnector connector, EmailFolderDefinition folder)
	{
		// The factory is built asynchronously because the folder label has to be looked up before
		// any service can be handed out.
		return Ply.TplPrimitives.runAsTask<GmailEmailServiceFactory>(new GmailFactoryContinuations.CreateGmailServiceStep(cancellationToken, connector, folder));
	}

	IFoldersService<GmLabel> IEmailServiceFactory<GmLabel, GmailMessageIdentity, string>.CreateFoldersService()
	{
		// The same folders service instance is returned on every call, whereas the other Create
		// methods make a new object each time.
		return foldersService;
	}

	IMessagesFinder<GmLabel, GmailMessageIdentity> IEmailServiceFactory<GmLabel, GmailMessageIdentity, string>.CreateMessagesFinder()
	{
		return new GmailClient(driver);
	}

	IMessagesService<GmLabel, string> IEmailServiceFactory<GmLabel, GmailMessageIdentity, string>.CreateMessagesService()
	{
		// The messages service is bound to the label resolved when the factory was created, so it
		// works against that one label.
		return new GmailGateway(driver, label);
	}

	IMessageFetcher<GmailMessageIdentity> IEmailServiceFactory<GmLabel, GmailMessageIdentity, string>.CreateMessagesFetcher()
	{
		return new GmailMessageProvider(driver);
	}

	/// <summary>
	/// All services created here share the driver; once the factory is disposed, none of them may
	/// be used.
	/// </summary>
	void IDisposable.Dispose()
	{
		driver.Dispose();
	}
}

internal static partial class GmailFactoryContinuations
{
	[System.Serializable]
	internal sealed partial class GetLabelStep : FSharpFunc<Unit, Ply.Ply<GmailEmailServiceFactory>>
	{
		[DebuggerNonUserCode]
		internal GetLabelStep(GmailDriver driver, GmailLabelQuery request, TaskAwaiter<GmLabel> labelAwaiter)
		{
			this.driver = driver;
			this.request = request;
			this.labelAwaiter = labelAwaiter;
		}
	}

	[System.Serializable]
	internal sealed partial class CreateGmailServiceStep : FSharpFunc<Unit, Ply.Ply<GmailEmailServiceFactory>>
	{
		[DebuggerNonUserCode]
		internal CreateGmailServiceStep(CancellationToken cancellationToken, GmailDataConnector connector, EmailFolderDefinition folder)
		{
			this.cancellationToken = cancellationToken;
			this.connector = connector;
			this.folder = folder;
		}
	}
}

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
