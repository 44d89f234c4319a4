/*
 * Holds the state of an asynchronous chain that yields an ImapFolderSource, as four F# functions
 * from Unit to a Ply of that source. Each constructor only copies its arguments into fields, so a
 * later step carries what earlier steps produced. The captured values grow along the chain: an
 * awaiter for an ImapClient, then the client with an awaiter for an ImapFolder, then the client
 * and folder with an awaiter for the folder's access.
 */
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

internal static partial class ImapContinuations
{
	[System.Serializable]
	internal sealed partial class ConnectImapStep : FSharpFunc<Unit, Ply.Ply<ImapFolderSource>>
	{
		[DebuggerNonUserCode]
		internal ConnectImapStep(CancellationToken cancellationToken, EmailFolderDefinition folder, TaskAwaiter<ImapClient> clientAwaiter)
		{
			// Keeps the token and folder definition alongside the pending client awaiter.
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
			// Unlike its neighbours, this step holds no awaiter, only the certificate validator,
			// IMAP connector, folder definition and token.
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
			// Keeps the client that was already obtained and the folder provider alongside the
			// awaiter for the folder being opened.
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
			// Unlike the other steps, this one takes no cancellation token.
			this.imapClient = imapClient;
			this.session = session;
			this.imapFolder = imapFolder;
			this.accessAwaiter = accessAwaiter;
		}
	}
}


