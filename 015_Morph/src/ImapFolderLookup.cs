/*
 * Builds Ply-based workflows that find IMAP folders through the MailKit client held by an
 * ImapFolderProvider. A lookup by name runs the search workflow inside Ply's tryWith. That way a
 * FolderNotFoundException becomes an empty option, while any other exception still propagates. The
 * inbox workflow returns the client's Inbox directly. The other classes are F# closures that carry
 * the provider, cancellation token, folder name or a pending task awaiter from one asynchronous
 * step to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Ply;

#nullable disable
#pragma warning disable 109

internal static partial class ImapFolderLookup
{
  [Serializable]
  internal sealed partial class ImapFolderNamesWorkflow : 
    FSharpFunc<Unit, Ply<IList<string>>>
  {
    public ImapFolderProvider Source;
    public CancellationToken Token;

    [DebuggerNonUserCode]
    internal ImapFolderNamesWorkflow(ImapFolderProvider client, CancellationToken ct)
    {
      this.Source = client;
      this.Token = ct;
    }
  }

  /// <summary>
  /// This is the error branch for the name lookup: it turns a missing folder into None instead of a
  /// failure.
  /// </summary>
  [Serializable]
  internal sealed class FolderNotFoundHandler : 
    FSharpFunc<Exception, Ply<FSharpOption<ImapFolder>>>
  {
    internal static readonly FolderNotFoundHandler Instance = new FolderNotFoundHandler();

    [DebuggerNonUserCode]
    internal FolderNotFoundHandler()
    {
    }

    public override Ply<FSharpOption<ImapFolder>> Invoke([In] Exception ex)
    {
      // For FSharpOption, null stands for None, so a missing folder yields an empty option.
      if (ex is FolderNotFoundException)
        return Ply.TplPrimitives.ret<FSharpOption<ImapFolder>>(null);
      // Rethrowing through ExceptionDispatchInfo keeps the original stack trace instead of
      // starting a new trace at this handler.
      ExceptionDispatchInfo.Capture(ex).Throw();
      // This line is never reached, because Throw does not return; it only gives the method a
      // value on every path.
      return default (Ply<FSharpOption<ImapFolder>>);
    }
  }

  [Serializable]
  internal sealed partial class MailFolderListContinuation : 
    FSharpFunc<Unit, Ply<IList<ImapFolder>>>
  {
    /// <summary>
    /// This awaiter belongs to a task that yields the mail folders, and it is hidden from the
    /// debugger view.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<IList<IMailFolder>> FolderAwaiter;

    [DebuggerNonUserCode]
    internal MailFolderListContinuation(TaskAwaiter<IList<IMailFolder>> awaiter)
    {
      this.FolderAwaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed class ImapFolderLookupWorkflow : 
    FSharpFunc<Unit, Ply<FSharpOption<ImapFolder>>>
  {
    public ImapFolderProvider Source;
    public CancellationToken Token;
    public string FolderName;

    [DebuggerNonUserCode]
    internal ImapFolderLookupWorkflow(ImapFolderProvider client, CancellationToken ct, string folderName)
    {
      this.Source = client;
      this.Token = ct;
      this.FolderName = folderName;
    }

    /// <summary>
    /// tryWith runs the search and sends any exception raised there to FolderNotFoundHandler. For
    /// example, asking for a folder name that does not exist returns None rather than throwing.
    /// </summary>
    public override Ply<FSharpOption<ImapFolder>> Invoke([In] Unit unitVar0) => Ply.TplPrimitives.tryWith<FSharpOption<ImapFolder>>(new ImapFolderSearchWorkflow(this.Source, this.Token, this.FolderName), FolderNotFoundHandler.Instance);
  }

  [Serializable]
  internal sealed partial class ImapFolderListWorkflow : 
    FSharpFunc<Unit, Ply<IList<ImapFolder>>>
  {
    public ImapFolderProvider Source;
    public CancellationToken Token;

    [DebuggerNonUserCode]
    internal ImapFolderListWorkflow(ImapFolderProvider client, CancellationToken ct)
    {
      this.Source = client;
      this.Token = ct;
    }
  }

  [Serializable]
  internal sealed partial class ImapFolderSearchWorkflow : FSharpFunc<Unit, Ply<FSharpOption<ImapFolder>>>
  {
    public ImapFolderProvider Source;
    public CancellationToken Token;
    public string FolderName;

    [DebuggerNonUserCode]
    internal ImapFolderSearchWorkflow(ImapFolderProvider client, CancellationToken ct, string folderName)
    {
      this.Source = client;
      this.Token = ct;
      this.FolderName = folderName;
    }
  }

  [Serializable]
  internal sealed class InboxWorkflow : 
    FSharpFunc<Unit, Ply<ImapFolder>>
  {
    public ImapFolderProvider Source;

    [DebuggerNonUserCode]
    internal InboxWorkflow(ImapFolderProvider client) => this.Source = client;

    /// <summary>
    /// The client's Inbox is cast to ImapFolder, which throws InvalidCastException if the Inbox is
    /// some other IMailFolder.
    /// </summary>
    public override Ply<ImapFolder> Invoke([In] Unit arg0) => Ply.TplPrimitives.ret<ImapFolder>((ImapFolder) this.Source.Client.Inbox);
  }

  [Serializable]
  internal sealed partial class MailFolderContinuation : 
    FSharpFunc<Unit, Ply<FSharpOption<ImapFolder>>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<IMailFolder> Awaiter;

    [DebuggerNonUserCode]
    internal MailFolderContinuation(TaskAwaiter<IMailFolder> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class ImapFolderListContinuation : 
    FSharpFunc<Unit, Ply<IList<string>>>
  {
    /// <summary>
    /// This awaiter yields ImapFolder objects, while this closure's own result type is a list of
    /// names.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<IList<ImapFolder>> Awaiter;

    [DebuggerNonUserCode]
    internal ImapFolderListContinuation(TaskAwaiter<IList<ImapFolder>> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }
}
