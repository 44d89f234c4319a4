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

[Microsoft.FSharp.Core.InterfaceAttribute]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IEmailServiceFactory<TFolder, TMessageId, TMessage> : IDisposable
{
	IFoldersService<TFolder> CreateFoldersService();

	IMessagesFinder<TFolder, TMessageId> CreateMessagesFinder();

	IMessageFetcher<TMessageId> CreateMessagesFetcher();

	IMessagesService<TFolder, TMessage> CreateMessagesService();
}
