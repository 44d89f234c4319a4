// The Exchange folder provider's constructor and the steps its folder members start as tasks.
// The folder dictionary (path -> folder, message folders under the mailbox root) is loaded once,
// on first use, through FolderCache; the inbox is bound by its id on every request.
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Ply;

internal sealed partial class ExchangeFolderProvider
{
  /// <summary>
  /// A null mailbox makes the folder ids name the authenticated account's own folders.
  /// </summary>
  internal ExchangeFolderProvider(ExchangeService service, Mailbox mailbox)
  {
    this.Service = service;
    this.RootFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
    this.InboxFolderId = new FolderId(WellKnownFolderName.Inbox, mailbox);
    this.FolderCache = new Lazy<Dictionary<string, Folder>>(this.GetFolderDictionary);
  }
}

internal static class ExchangeFolderSteps
{
  [Serializable]
  internal sealed class AllFolderNamesStep : FSharpFunc<Unit, Ply<IList<string>>>
  {
    public ExchangeFolderProvider Provider;

    internal AllFolderNamesStep(ExchangeFolderProvider provider)
    {
      this.Provider = provider;
    }

    public override Ply<IList<string>> Invoke(Unit unit)
    {
      return new Ply<IList<string>>(new List<string>(this.Provider.FolderCache.Value.Keys));
    }
  }

  [Serializable]
  internal sealed class AllFoldersStep : FSharpFunc<Unit, Ply<IList<Folder>>>
  {
    public ExchangeFolderProvider Provider;

    internal AllFoldersStep(ExchangeFolderProvider provider)
    {
      this.Provider = provider;
    }

    public override Ply<IList<Folder>> Invoke(Unit unit)
    {
      return new Ply<IList<Folder>>(new List<Folder>(this.Provider.FolderCache.Value.Values));
    }
  }

  [Serializable]
  internal sealed class InboxFolderStep : FSharpFunc<Unit, Ply<Folder>>
  {
    public ExchangeFolderProvider Provider;

    internal InboxFolderStep(ExchangeFolderProvider provider)
    {
      this.Provider = provider;
    }

    public override Ply<Folder> Invoke(Unit unit)
    {
      return new Ply<Folder>(Folder.Bind(this.Provider.Service, this.Provider.InboxFolderId));
    }
  }

  [Serializable]
  internal sealed class FindFolderStep : FSharpFunc<Unit, Ply<FSharpOption<Folder>>>
  {
    public ExchangeFolderProvider Provider;
    public string FolderName;

    internal FindFolderStep(ExchangeFolderProvider provider, string folderName)
    {
      this.Provider = provider;
      this.FolderName = folderName;
    }

    public override Ply<FSharpOption<Folder>> Invoke(Unit unit)
    {
      // The name is matched exactly against the folder paths; an unknown name gives None.
      Dictionary<string, Folder> folders = this.Provider.FolderCache.Value;
      Folder folder;
      return new Ply<FSharpOption<Folder>>(folders.TryGetValue(this.FolderName, out folder) ? FSharpOption<Folder>.Some(folder) : null);
    }
  }
}
