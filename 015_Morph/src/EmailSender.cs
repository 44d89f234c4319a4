/*
 * Builds MIME messages and sends them over SMTP, lists Exchange folders, adapts F# callbacks to
 * IProgress, and keeps or drops dataset columns. Sending starts at SendEmailAsync, which runs a
 * CertValidatedSendState as a Ply task. SendAndDisconnect wraps ConnectAndSend in a try/finally
 * that ends with ClientCloser, and ConnectAndSend wraps SmtpConnectOperation in a try/finally that
 * ends with DisconnectClient. So the order is: the operation, then attachment disposal and
 * disconnect, then closing the client. The nested classes are F# function objects that hold their
 * captured token, connector, message and client in public fields until Ply invokes them.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using MailKit.Net.Smtp;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Network;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class EmailSender
{

  /// <summary>
  /// The sender is LoginEmail when IsAccountSender is set, otherwise SenderEmail. The second
  /// argument to ParseMailboxAddress is only a context label. To, Cc and Bcc are each parsed from
  /// the message's strings. The body is a single text part, or a multipart when there are
  /// attachments.
  /// </summary>
  internal static MimeMessage BuildMimeMessage(EmailMsg msg, ISmtpDataConnector s)
  {
    MimeMessage message = new MimeMessage();
    message.Subject = msg.Subject;
    // The variable first holds the message's own From list, so the sender added below goes into
    // the message. Later assignments replace it with freshly parsed lists, which leaves From
    // unchanged.
    InternetAddressList from = message.From;
    MailboxAddress mailboxAddress = s.IsAccountSender ? MailUtilities.ParseMailboxAddress(s.LoginEmail, "Morph.Network.MorphServerSmtpRequestHandler.SendEmailViaSmtp.addrFrom.IsAccountSender") : MailUtilities.ParseMailboxAddress(s.SenderEmail, "Morph.Network.MorphServerSmtpRequestHandler.SendEmailViaSmtp.addrFrom.IsNotAccountSender");
    from.Add(mailboxAddress);
    from = MailUtilities.ParseAddressList(msg.To);
    message.To.AddRange(from);
    from = MailUtilities.ParseAddressList(msg.Cc);
    message.Cc.AddRange(from);
    from = MailUtilities.ParseAddressList(msg.Bcc);
    message.Bcc.AddRange(from);
    // IsHtml selects the text/html subtype; otherwise the body is sent as text/plain with the same
    // Body string.
    TextPart textPart = !msg.IsHtml ? new TextPart("plain", new object[1]
    {
      msg.Body
    }) : new TextPart("html", new object[1]
    {
      msg.Body
    });
    // This is the same object as message, so setting Body here sets the body of the returned
    // message.
    MimeMessage mimeMessage = message;
    MimeEntity mimeEntity;
    // With zero attachments, the text part alone is the body. For example, with two attachments
    // the body is multipart/mixed with the text part first, then the two attachment parts in array
    // order.
    switch (msg.Attachments.Length)
    {
      case 0:
        mimeEntity = textPart;
        break;
      default:
        MimeKit.Multipart multipart = new MimeKit.Multipart("mixed", new object[1]
        {
          textPart
        });
        EmailSender.PartAppender mimeToMailMsgItem = new EmailSender.PartAppender(multipart);
        FSharpFunc<EmailAttachment, MimePart> fsharpFunc = EmailSender.AttachmentToMimePart.Instance;
        EmailAttachment[] attachments = msg.Attachments;
        // Map is lazy, so Iterate drives it: each attachment is converted to a MimePart and
        // immediately appended to the multipart.
        SeqModule.Iterate<MimePart>(mimeToMailMsgItem, SeqModule.Map<EmailAttachment, MimePart>(fsharpFunc, attachments));
        mimeEntity = multipart;
        break;
    }
    mimeMessage.Body = mimeEntity;
    return message;
  }

  /// <summary>
  /// DisconnectClient is the finally step, so attachment streams are disposed and the client
  /// disconnected whether SmtpConnectOperation completes or throws.
  /// </summary>
  internal static Ply.Ply<Unit> ConnectAndSend(CancellationToken token, ISmtpDataConnector smtpcred, EmailMsg msg, SmtpClient client)
  {
    FSharpFunc<Unit, Ply.Ply<Unit>> fsharpFunc1 = new EmailSender.SmtpConnectOperation(token, smtpcred, msg, client);
    EmailSender.DisconnectClient disconnect = new EmailSender.DisconnectClient(token, msg, client);
    return Ply.TplPrimitives.tryFinally<Unit>(fsharpFunc1, disconnect);
  }

  /// <summary>
  /// SendMessageContinuation calls ConnectAndSend, so its DisconnectClient finally runs before
  /// ClientCloser. The client is disconnected before it is closed.
  /// </summary>
  internal static Ply.Ply<Unit> SendAndDisconnect(CancellationToken token, ISmtpDataConnector smtpcred, EmailMsg msg, SmtpClient client)
  {
    FSharpFunc<Unit, Ply.Ply<Unit>> fsharpFunc1 = new EmailSender.SendMessageContinuation(token, smtpcred, msg, client);
    EmailSender.ClientCloser closer = new EmailSender.ClientCloser(client);
    return Ply.TplPrimitives.tryFinally<Unit>(fsharpFunc1, closer);
  }

  /// <summary>
  /// runAsTask starts the Ply computation built from CertValidatedSendState and exposes it as a
  /// Task that completes with unit.
  /// </summary>
  internal static System.Threading.Tasks.Task<Unit> SendEmailAsync(CancellationToken token, ISslCertificateValidator certValidator, ISmtpDataConnector smtpcred, EmailMsg msg)
  {
    FSharpFunc<Unit, Ply.Ply<Unit>> fsharpFunc = new EmailSender.CertValidatedSendState(token, certValidator, smtpcred, msg);
    return Ply.TplPrimitives.runAsTask<Unit>(fsharpFunc);
  }

  /// <summary>
  /// Delays the ConnectAndSend call until Ply invokes it, so that it runs inside
  /// SendAndDisconnect's try block.
  /// </summary>
  [Serializable]
  internal sealed class SendMessageContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
  {
    public CancellationToken CancelToken;
    public ISmtpDataConnector Connector;
    public EmailMsg Message;
    public SmtpClient Client;

    [DebuggerNonUserCode]
    internal SendMessageContinuation(CancellationToken token, ISmtpDataConnector smtpcred, EmailMsg msg, SmtpClient client)
    {
      this.CancelToken = token;
      this.Connector = smtpcred;
      this.Message = msg;
      this.Client = client;
    }

    public override Ply.Ply<Unit> Invoke(Unit u)
    {
      return EmailSender.ConnectAndSend(this.CancelToken, this.Connector, this.Message, this.Client);
    }
  }

  /// <summary>
  /// Used as the Iterate callback in BuildMimeMessage. It returns null, which is how F# unit is
  /// represented.
  /// </summary>
  [Serializable]
  internal sealed class PartAppender : FSharpFunc<MimePart, Unit>
  {
    public MimeKit.Multipart Multipart;

    [DebuggerNonUserCode]
    internal PartAppender(MimeKit.Multipart multipart)
    {
      this.Multipart = multipart;
    }

    public override Unit Invoke(MimePart v)
    {
      this.Multipart.Add(v);
      return null;
    }
  }

  [Serializable]
  internal sealed partial class SmtpConnectContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
  {
    /// <summary>
    /// Holds the state needed to resume after awaiting a task that yields an SmtpClient.
    /// ConnectAwaiter is the awaiter for that task.
    /// </summary>
    public CancellationToken CancelToken;
    public ISmtpDataConnector Connector;
    public EmailMsg Message;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<SmtpClient> ConnectAwaiter;

    [DebuggerNonUserCode]
    internal SmtpConnectContinuation(CancellationToken token, ISmtpDataConnector smtpcred, EmailMsg msg, TaskAwaiter<SmtpClient> value)
    {
      this.CancelToken = token;
      this.Connector = smtpcred;
      this.Message = msg;
      this.ConnectAwaiter = value;
    }
  }

  [Serializable]
  internal sealed partial class TaskAwaitContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
  {
    /// <summary>
    /// Holds the awaiter of a task that has no result, for resuming once it completes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal TaskAwaitContinuation(TaskAwaiter value)
    {
      this.Awaiter = value;
    }
  }

  /// <summary>
  /// The finally step of ConnectAndSend. The attachment streams stay open until the wrapped
  /// operation has finished, because the MimeContent parts built from them read those same streams.
  /// </summary>
  [Serializable]
  internal sealed class DisconnectClient : FSharpFunc<Unit, Unit>
  {
    public CancellationToken CancelToken;
    public EmailMsg Message;
    public SmtpClient Client;

    [DebuggerNonUserCode]
    internal DisconnectClient(CancellationToken token, EmailMsg msg, SmtpClient client)
    {
      this.CancelToken = token;
      this.Message = msg;
      this.Client = client;
    }

    public override Unit Invoke(Unit unitVar)
    {
      EmailAttachment[] attachments = this.Message.Attachments;
      // Every attachment's Content stream is disposed before disconnecting, in array order.
      SeqModule.Iterate<EmailAttachment>(EmailSender.AttachmentDisposer.Instance, attachments);
      // Passing true asks MailKit to send QUIT before closing the connection; the caller's token
      // can cancel that exchange.
      this.Client.Disconnect(true, this.CancelToken);
      return null;
    }
  }

  [Serializable]
  internal sealed partial class ClientCloser : FSharpFunc<Unit, Unit>
  {
    /// <summary>
    /// The client that SendAndDisconnect closes last, after DisconnectClient has run.
    /// </summary>
    public SmtpClient Client;

    [DebuggerNonUserCode]
    internal ClientCloser(SmtpClient c)
    {
      this.Client = c;
    }
  }

  [Serializable]
  internal sealed partial class CertValidatedSendState : FSharpFunc<Unit, Ply.Ply<Unit>>
  {
    /// <summary>
    /// Everything needed to validate the server certificate and send one message. It is captured by
    /// SendEmailAsync and run through runAsTask.
    /// </summary>
    public CancellationToken CancelToken;
    public ISslCertificateValidator CertValidator;
    public ISmtpDataConnector Connector;
    public EmailMsg Message;

    [DebuggerNonUserCode]
    internal CertValidatedSendState(CancellationToken token, ISslCertificateValidator certValidator, ISmtpDataConnector smtpcred, EmailMsg msg)
    {
      this.CancelToken = token;
      this.CertValidator = certValidator;
      this.Connector = smtpcred;
      this.Message = msg;
    }
  }

  [Serializable]
  internal sealed partial class SmtpConnectOperation : FSharpFunc<Unit, Ply.Ply<Unit>>
  {
    /// <summary>
    /// The protected body of ConnectAndSend. Its fields match those given to DisconnectClient, plus
    /// the connector.
    /// </summary>
    public CancellationToken CancelToken;
    public ISmtpDataConnector Connector;
    public EmailMsg Message;
    public SmtpClient Client;

    [DebuggerNonUserCode]
    internal SmtpConnectOperation(CancellationToken token, ISmtpDataConnector smtpcred, EmailMsg msg, SmtpClient client)
    {
      this.CancelToken = token;
      this.Connector = smtpcred;
      this.Message = msg;
      this.Client = client;
    }
  }

  /// <summary>
  /// A stateless singleton created once in the static constructor and shared by every
  /// DisconnectClient.
  /// </summary>
  [Serializable]
  internal sealed class AttachmentDisposer : FSharpFunc<EmailAttachment, Unit>
  {
    internal static readonly EmailSender.AttachmentDisposer Instance;

    static AttachmentDisposer()
    {
      EmailSender.AttachmentDisposer.Instance = new EmailSender.AttachmentDisposer();
    }

    [DebuggerNonUserCode]
    internal AttachmentDisposer()
    {
    }

    public override Unit Invoke(EmailAttachment att)
    {
      // This also ends the streams wrapped by attachment MimeParts, so it must come only after the
      // message has been written.
      att.Content.Dispose();
      return null;
    }
  }

  /// <summary>
  /// A stateless singleton used by BuildMimeMessage to map each attachment to a MIME part.
  /// </summary>
  [Serializable]
  internal sealed class AttachmentToMimePart : FSharpFunc<EmailAttachment, MimePart>
  {
    internal static readonly EmailSender.AttachmentToMimePart Instance;

    static AttachmentToMimePart()
    {
      EmailSender.AttachmentToMimePart.Instance = new EmailSender.AttachmentToMimePart();
    }

    [DebuggerNonUserCode]
    internal AttachmentToMimePart()
    {
    }

    public override MimePart Invoke(EmailAttachment email)
    {
      // ContentEncoding.Default marks the stream as raw, unencoded bytes; Base64 is applied as the
      // transfer encoding when the part is written. FileName supplies the attachment's file name.
      return new MimePart()
      {
        Content = new MimeContent(email.Content, ContentEncoding.Default),
        ContentDisposition = new ContentDisposition("attachment"),
        ContentTransferEncoding = ContentEncoding.Base64,
        FileName = email.FileName
      };
    }
  }
}

[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed partial class ExchangeFolderProvider : FolderProviderBase<Microsoft.Exchange.WebServices.Data.Folder>
{
  /// <summary>
  /// The Exchange service that all folder lookups go through.
  /// </summary>
  internal Microsoft.Exchange.WebServices.Data.ExchangeService Service;
  /// <summary>
  /// The folder that GetFolderDictionary searches beneath.
  /// </summary>
  internal Microsoft.Exchange.WebServices.Data.FolderId RootFolderId;
  internal Microsoft.Exchange.WebServices.Data.FolderId InboxFolderId;
  /// <summary>
  /// A lazily built dictionary from folder name to folder.
  /// </summary>
  internal Lazy<Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder>> FolderCache;

  /// <summary>
  /// A Mailbox is built from connector.Mailbox only when UseCustomMailbox is set; otherwise null is
  /// passed to the constructor.
  /// </summary>
  internal static ExchangeFolderProvider Create(Microsoft.Exchange.WebServices.Data.ExchangeService service, ExchangeDataConnector connector)
  {
    Microsoft.Exchange.WebServices.Data.Mailbox mailbox = connector.UseCustomMailbox ? new Microsoft.Exchange.WebServices.Data.Mailbox(connector.Mailbox) : null;
    return new ExchangeFolderProvider(service, mailbox);
  }

  public override System.Threading.Tasks.Task<IList<string>> GetAllFolderNames(CancellationToken token)
  {
    // Each public lookup wraps a step object that holds this provider and runs it through Ply as a
    // Task.
    return Ply.TplPrimitives.runAsTask<IList<string>>(new ExchangeFolderSteps.AllFolderNamesStep(this));
  }

  public override System.Threading.Tasks.Task<IList<Microsoft.Exchange.WebServices.Data.Folder>> GetAllFolders(CancellationToken token)
  {
    return Ply.TplPrimitives.runAsTask<IList<Microsoft.Exchange.WebServices.Data.Folder>>(new ExchangeFolderSteps.AllFoldersStep(this));
  }

  public override System.Threading.Tasks.Task<Microsoft.Exchange.WebServices.Data.Folder> GetInboxFolder(CancellationToken token)
  {
    return Ply.TplPrimitives.runAsTask<Microsoft.Exchange.WebServices.Data.Folder>(new ExchangeFolderSteps.InboxFolderStep(this));
  }

  public override System.Threading.Tasks.Task<FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>> FindFolderByName(CancellationToken token, string name)
  {
    return Ply.TplPrimitives.runAsTask<FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>>(new ExchangeFolderSteps.FindFolderStep(this, name));
  }

  /// <summary>
  /// Loads all message folders under RootFolderId, keyed by string. It uses CancellationToken.None,
  /// so callers cannot cancel this load.
  /// </summary>
  internal Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder> GetFolderDictionary()
  {
    Microsoft.Exchange.WebServices.Data.ExchangeService exchangeService = this.Service;
    Microsoft.Exchange.WebServices.Data.FolderId folderId = this.RootFolderId;
    CancellationToken none = CancellationToken.None;
    return Morph.Engine.Email.Exchange.ExchangeFoldersLoader.getAllMessageFoldersDictionary(none, exchangeService, folderId);
  }
}

/// <summary>
/// Adapts an F# function to IProgress&lt;T&gt;.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed class ProgressReporter<T> : IProgress<T>
{
  internal FSharpFunc<T, Unit> Callback;

  void IProgress<T>.Report(T report)
  {
    // Each report invokes Callback directly on the thread that called Report.
    this.Callback.Invoke(report);
  }
}

[CompilationMapping(SourceConstructFlags.Module)]
internal static class ColumnFilters
{
  /// <summary>
  /// The fields of the first input's dataset are filtered by the action's column names. Keep
  /// selects those columns and Remove drops them.
  /// </summary>
  internal static Field[] FilterColumns(KeepRemoveColumnsAction action)
  {
    Field[] fields = action.FirstInput.Dataset.Fields;
    FSharpFunc<Field[], Field[]> fsharpFunc;
    switch (action.Mode)
    {
      case KeepRemoveColumnsMode.Keep:
        StringCollection columnNames1 = action.ColumnNames;
        fsharpFunc = new ColumnFilters.SelectFieldsFilter(columnNames1);
        break;
      case KeepRemoveColumnsMode.Remove:
        StringCollection columnNames2 = action.ColumnNames;
        fsharpFunc = new ColumnFilters.RemoveFieldsFilter(columnNames2);
        break;
      default:
        // Any other mode fails here through systemfail, before any filter is invoked.
        fsharpFunc = Morph.FSContracts.Helper.systemfail<FSharpFunc<Field[], Field[]>>("unknown mode");
        break;
    }
    return fsharpFunc.Invoke(fields);
  }

  /// <summary>
  /// Wraps DatasetModule.RemoveFields with the column names captured from the action.
  /// </summary>
  [Serializable]
  internal sealed class RemoveFieldsFilter : FSharpFunc<Field[], Field[]>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public StringCollection ColumnNames;

    [DebuggerNonUserCode]
    internal RemoveFieldsFilter(StringCollection columnNames2)
    {
      this.ColumnNames = columnNames2;
    }

    public override Field[] Invoke(Field[] fields)
    {
      return DatasetModule.RemoveFields(this.ColumnNames, fields);
    }
  }

  /// <summary>
  /// Wraps DatasetModule.SelectFields with the column names captured from the action.
  /// </summary>
  [Serializable]
  internal sealed class SelectFieldsFilter : FSharpFunc<Field[], Field[]>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public StringCollection ColumnNames;

    [DebuggerNonUserCode]
    internal SelectFieldsFilter(StringCollection columnNames1)
    {
      this.ColumnNames = columnNames1;
    }

    public override Field[] Invoke(Field[] fields)
    {
      return DatasetModule.SelectFields(this.ColumnNames, fields);
    }
  }
}

/// <summary>
/// Two fixed string lists built once when the type is first used: FirstList with 24 entries and
/// SecondList with 10, each resolved through StringLookup.
/// </summary>
internal static class ConstantLists
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> FirstList;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> SecondList;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int CachedIndex;

  static ConstantLists()
  {
    // ListModule.OfArray keeps the array order, so the list order matches the lookup order shown.
    FirstList = ListModule.OfArray(new string[]
    {
      StringLookup.LookupString(-1667702986),
      StringLookup.LookupString(-1667702975),
      StringLookup.LookupString(-1667704679),
      StringLookup.LookupString(-1667704623),
      StringLookup.LookupString(-1667704599),
      StringLookup.LookupString(-1667704799),
      StringLookup.LookupString(-1667704710),
      StringLookup.LookupString(-1667704398),
      StringLookup.LookupString(-1667704374),
      StringLookup.LookupString(-1667704551),
      StringLookup.LookupString(-1667704495),
      StringLookup.LookupString(-1667704472),
      StringLookup.LookupString(-1667704160),
      StringLookup.LookupString(-1667704072),
      StringLookup.LookupString(-1667704307),
      StringLookup.LookupString(-1667704250),
      StringLookup.LookupString(-1667703906),
      StringLookup.LookupString(-1667703899),
      StringLookup.LookupString(-1667703811),
      StringLookup.LookupString(-1667704011),
      StringLookup.LookupString(-1667703996),
      StringLookup.LookupString(-1667705700),
      StringLookup.LookupString(-1667705684),
      StringLookup.LookupString(-1667705628)
    });
    SecondList = ListModule.OfArray(new string[]
    {
      StringLookup.LookupString(-1667705796),
      StringLookup.LookupString(-1667705774),
      StringLookup.LookupString(-1667705761),
      StringLookup.LookupString(-1667705781),
      StringLookup.LookupString(-1667705737),
      StringLookup.LookupString(-1667705755),
      StringLookup.LookupString(-1667705455),
      StringLookup.LookupString(-1667705469),
      StringLookup.LookupString(-1667705457),
      StringLookup.LookupString(-1667705413)
    });
  }
}
