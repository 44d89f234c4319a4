/*
 * Lists and looks up mail folders through a MailKit ImapClient on behalf of FolderProviderBase.
 * Each override passes this provider, and with it the shared Client, to a workflow object from
 * ImapFolderLookup and runs it as a Task through Ply's runAsTask.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using MailKit.Net.Imap;

[Serializable]
internal sealed class ImapFolderProvider : FolderProviderBase<ImapFolder> {

  /// <summary>
  /// The connected client the folder workflows work against; it is shared by every call on this
  /// provider.
  /// </summary>
  internal ImapClient Client;

  /// <summary>
  ///GetAllFolders: CancellationToken -> System.Threading.Tasks.Task`1<IList`1<ImapFolder>>
  ///</summary>
  public override Task<IList<ImapFolder>> GetAllFolders(CancellationToken cancel) {
    return Ply.TplPrimitives.runAsTask<IList<ImapFolder>>(new ImapFolderLookup.ImapFolderListWorkflow(this, cancel));
  }

  /// <summary>
  ///GetAllFolderNames: CancellationToken -> System.Threading.Tasks.Task`1<IList`1<string>>
  ///</summary>
  public override Task<IList<string>> GetAllFolderNames(CancellationToken cancel) {
    return Ply.TplPrimitives.runAsTask<IList<string>>(new ImapFolderLookup.ImapFolderNamesWorkflow(this, cancel));
  }

  /// <summary>
  ///GetInboxFolder: CancellationToken -> System.Threading.Tasks.Task`1<ImapFolder>
  ///</summary>
  public override Task<ImapFolder> GetInboxFolder(CancellationToken cancel) {
    // Unlike the other lookups, the inbox workflow is not given the cancellation token, so this
    // call ignores cancel.
    return Ply.TplPrimitives.runAsTask<ImapFolder>(new ImapFolderLookup.InboxWorkflow(this));
  }

  /// <summary>
  ///FindFolderByName: CancellationToken -> string -> System.Threading.Tasks.Task`1<FSharpOption`1<ImapFolder>>
  ///</summary>
  public override Task<FSharpOption<ImapFolder>> FindFolderByName(CancellationToken cancel, string name) {
    // The name goes to the workflow with the token, and the answer comes back as an F# option.
    return Ply.TplPrimitives.runAsTask<FSharpOption<ImapFolder>>(new ImapFolderLookup.ImapFolderLookupWorkflow(this, cancel, name));
  }
}
#pragma warning restore 1591
