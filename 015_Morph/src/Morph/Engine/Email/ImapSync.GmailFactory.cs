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

