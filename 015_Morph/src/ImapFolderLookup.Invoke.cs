// The Invoke bodies of the IMAP folder lookup closures declared in ImapFolderLookup.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Ply;

#nullable disable

internal static partial class ImapFolderLookup
{
  internal sealed partial class ImapFolderNamesWorkflow
  {
    /// <summary>
    /// Lists the folders, then takes the full name of each.
    /// </summary>
    public override Ply<IList<string>> Invoke(Unit unitVar0)
    {
      TaskAwaiter<IList<ImapFolder>> awaiter = Ply.TplPrimitives.runAsTask<IList<ImapFolder>>(new ImapFolderListWorkflow(this.Source, this.Token)).GetAwaiter();
      return Ply.TplPrimitives.Binder<IList<string>>.Await<TaskAwaiter<IList<ImapFolder>>, IList<ImapFolder>>(ref awaiter, new ImapFolderListContinuation(awaiter));
    }
  }

  internal sealed partial class MailFolderListContinuation
  {
    public override Ply<IList<ImapFolder>> Invoke(Unit unitVar0)
    {
      IList<ImapFolder> folders = this.FolderAwaiter.GetResult().Cast<ImapFolder>().ToList();
      return Ply.TplPrimitives.ret<IList<ImapFolder>>(folders);
    }
  }

  internal sealed partial class ImapFolderListWorkflow
  {
    /// <summary>
    /// Every folder of the account's personal namespace, subscribed or not.
    /// </summary>
    public override Ply<IList<ImapFolder>> Invoke(Unit unitVar0)
    {
      ImapClient client = this.Source.Client;
      TaskAwaiter<IList<IMailFolder>> awaiter = client.GetFoldersAsync(client.PersonalNamespaces[0], false, this.Token).GetAwaiter();
      return Ply.TplPrimitives.Binder<IList<ImapFolder>>.Await<TaskAwaiter<IList<IMailFolder>>, IList<IMailFolder>>(ref awaiter, new MailFolderListContinuation(awaiter));
    }
  }

  internal sealed partial class ImapFolderSearchWorkflow
  {
    /// <summary>
    /// Asks the server for the folder by its full name; a missing folder raises
    /// FolderNotFoundException, which the lookup turns into None.
    /// </summary>
    public override Ply<FSharpOption<ImapFolder>> Invoke(Unit unitVar0)
    {
      TaskAwaiter<IMailFolder> awaiter = this.Source.Client.GetFolderAsync(this.FolderName, this.Token).GetAwaiter();
      return Ply.TplPrimitives.Binder<FSharpOption<ImapFolder>>.Await<TaskAwaiter<IMailFolder>, IMailFolder>(ref awaiter, new MailFolderContinuation(awaiter));
    }
  }

  internal sealed partial class MailFolderContinuation
  {
    public override Ply<FSharpOption<ImapFolder>> Invoke(Unit unitVar0)
    {
      return Ply.TplPrimitives.ret<FSharpOption<ImapFolder>>(FSharpOption<ImapFolder>.Some((ImapFolder)this.Awaiter.GetResult()));
    }
  }

  internal sealed partial class ImapFolderListContinuation
  {
    public override Ply<IList<string>> Invoke(Unit unitVar0)
    {
      IList<string> names = this.Awaiter.GetResult().Select(folder => folder.FullName).ToList();
      return Ply.TplPrimitives.ret<IList<string>>(names);
    }
  }
}
