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
internal interface IMessagesService<TFolder, TMessage>
{
	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task<FSharpResult<TMessage, Exception>[]> FindExistingMessages(CancellationToken cancellationToken, TFolder folder, string[] messageIds);

	[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
	Task<FSharpResult<TMessage, Exception>> MoveToFolderAsync(CancellationToken cancellationToken, TFolder folder, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<TMessage, Exception>> MoveToTrashAsync(CancellationToken cancellationToken, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<Unit, Exception>> DeleteAsync(CancellationToken cancellationToken, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<Unit, Exception>> MarkAsReadAsync(CancellationToken cancellationToken, TMessage message);

	[CompilationArgumentCounts(new int[] { 1, 1 })]
	Task<FSharpResult<Unit, Exception>> MarkAsUnreadAsync(CancellationToken cancellationToken, TMessage message);

	string MessageIdToString(TMessage message);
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
