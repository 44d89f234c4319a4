/*
 * Builds the F# function objects used to fetch Exchange messages, check them for attachments, save
 * attachments to disk, and format addresses and body text. The guarded classes first check their
 * cancellation token, then run an inner fetch or save job through Ply's tryWith. A matching
 * handler then turns a ServiceResponseException with ErrorItemNotFound into an empty result (None
 * or false) and rethrows any other error. Saving runs as a lazy pipeline: attachments are
 * filtered, paired with a resolved file name, then written by AttachmentFileWriter. Only the final
 * ToArray actually drives that pipeline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts;
using Ply;
using Morph.Engine.Email;

internal static partial class EmailAttachmentHelpers
{
  /// <summary>
  /// Uses the display form only when Name is non-empty and differs from Address under an ordinal
  /// comparison, so an address whose name is just the address again is not written twice. In that
  /// case the name is followed by the address inside the entity-escaped angle brackets from the
  /// literal. Otherwise only Address is returned.
  /// </summary>
  internal static string FormatEmailAddress(EmailAddress address)
  {
    return
      !string.IsNullOrEmpty(address.Name) &&!System.String.Equals(address.Name,  address.Address) ?
            
      ($"{ address.Name}&lt;{  address.Address}&gt;") : address.Address;
  }

  /// <summary>
  /// Returns None for an empty sequence rather than Some of an empty string. For example, two
  /// addresses formatted as "A" and "B" give Some "A;B". The sequence is enumerated twice, once by
  /// Any and once by the join.
  /// </summary>
  internal static FSharpOption<string> FormatEmailAddresses(
    FSharpFunc<EmailAddress, string> formatter,
    IEnumerable<EmailAddress> addresses )
  {
    return
      !Enumerable.Any(addresses) ?
            FSharpOption<string>.None :   FSharpOption<string>.Some(
        StringModule.Concat
              (
                ( ";"),
                SeqModule.Map( formatter,  addresses)));
  }

  /// <summary>
  /// The returned function reads from this one message, and only from properties it already holds,
  /// through TryGetProperty.
  /// </summary>
  internal static FSharpFunc<PropertyDefinitionBase, FSharpOption<string>> GetBodyTextSelector(
    EmailMessage message)
  {
    return new PropertyLookup(message);
  }

  /// <summary>
  /// With useTextBody set, only the TextBody text is used, and a missing TextBody or null Text
  /// gives None. Otherwise the secondary extended property is looked up through
  /// BodyTextSelectorFactory. That path gives None when the message cannot supply the property as a
  /// string.
  /// </summary>
  internal static FSharpOption<string> GetBodyText(
    bool useTextBody,
    EmailMessage message)
  {
    if (useTextBody)
    {
      if (message.TextBody != null)
      {
        if (message.TextBody.Text != null)
        {
          return FSharpOption<string>.Some(message.TextBody.Text);
        }
      }

      return FSharpOption<string>.None;
    }

    // InvokeFast applies both curried arguments at once: the message builds the selector, and the
    // property definition is then passed to it.
    return FSharpFunc<EmailMessage, ExtendedPropertyDefinition>.InvokeFast<FSharpOption<string>>(BodyTextSelectorFactory.Instance, 
      message, MessagePropertySets.SecondaryExtendedProperty);
  }

  /// <summary>
  /// File attachments keep their own name, while item attachments get a fresh random GUID name
  /// ending in ".eml". Both names go through nameResolver. Any other attachment kind goes to
  /// Helper.systemfail together with its type name.
  /// </summary>
  internal static string ResolveAttachmentName(
    FSharpFunc<string, string> nameResolver,
    Attachment attachment)
  {
    if (!(attachment is FileAttachment))
    {
      return attachment is ItemAttachment ? nameResolver.Invoke(($"{ Guid.NewGuid()}.eml")) : Helper.systemfail<string>
            (
              $"kind of attachment  { attachment.GetType().FullName }") ;
    }

    FileAttachment fileAttachment = (FileAttachment) attachment;
    return nameResolver.Invoke( fileAttachment.Name);
  }

  /// <summary>
  /// The writer captures the message so that a failure can be reported with its subject.
  /// </summary>
  internal static FSharpFunc<Tuple<Attachment, string>, string> CreateAttachmentSaver(
    string savePath,
    CancellationToken token,
    EmailMessage message)
  {
    return new AttachmentFileWriter(savePath, token, message);
  }

  [Serializable]
  internal sealed class AttachmentPresenceCheck : FSharpFunc<Unit, Ply<bool>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;
    public bool IncludeAll;
    [DebuggerNonUserCode]
    internal AttachmentPresenceCheck(ExchangeMessagesFetcher context, ItemId itemId, bool includeAll)
    {
      this.Context = context;
      this.ItemId = itemId;
      this.IncludeAll = includeAll;
    }

    /// <summary>
    /// Binds a fresh copy of the message holding only the attachment collection, then reports
    /// whether any attachment passes AttachmentFilterInverse. The Ply is built from a value that is
    /// already computed, so the service call runs synchronously inside Invoke.
    /// </summary>
    public override Ply<bool> Invoke(Unit _arg1)
    {
      EmailMessage message = EmailMessage.Bind(
        this.Context.Service,
        this.ItemId,
        new PropertySet(ItemSchema.Attachments));

      AttachmentCollection value = message.Attachments
        ;
      return new Ply<bool>
            (
              !SeqModule.IsEmpty(SeqModule.Filter
                                 (new AttachmentFilterInverse(IncludeAll) ,  value)));
    }
  }

  /// <summary>
  /// Curried in two steps, message first and then property definition, so GetBodyText can call it
  /// through InvokeFast.
  /// </summary>
  [Serializable]
  internal sealed class BodyTextSelectorFactory : FSharpFunc<EmailMessage, FSharpFunc<ExtendedPropertyDefinition, FSharpOption<string>>>
  {
    [DebuggerNonUserCode]
    internal BodyTextSelectorFactory()
    {
    }

    internal static readonly BodyTextSelectorFactory Instance = new BodyTextSelectorFactory();

    public override FSharpFunc<ExtendedPropertyDefinition, FSharpOption<string>> Invoke(EmailMessage message)
    {
      FSharpFunc<PropertyDefinitionBase, FSharpOption<string>> selector = GetBodyTextSelector(message);
      return new ExtendedPropertyAdapter(selector);
    }
  }

  [Serializable]
  internal sealed class MessageFetcher : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;

    [DebuggerNonUserCode]
    internal MessageFetcher(ExchangeMessagesFetcher context, ItemId itemId)
    {
      this.Context = context;
      this.ItemId = itemId;
    }

    /// <summary>
    /// Always returns Some. A None result arises only from ServiceErrorNoneHandler when
    /// MessageFetchGuarded wraps this call.
    /// </summary>
    public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit _arg1)
    {
      // Binds with Context.MessageProperties, which is a different property set from the
      // Context.ItemProperties used by AttachmentSaveJob.
      FetchedMessage fetched = ExchangeMessagesFetcher.BuildMessageSummary(Context.IncludeAttachments, EmailMessage.Bind(Context.Service, ItemId, Context.MessageProperties));
      return new Ply<FSharpOption<FetchedMessage>>
            (FSharpOption<FetchedMessage>.Some(fetched));
    }
  }

  [Serializable]
  internal abstract class BatchAwaiter : FSharpFunc<Unit, Ply<Unit>>
  {
    /// <summary>
    /// Holds the awaiter of a task whose result is an array of FSharpResult values, one entry per
    /// element of that array.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<FSharpResult<Unit, Exception>[]> Awaiter;

    [DebuggerNonUserCode]
    internal BatchAwaiter(
      TaskAwaiter<FSharpResult<Unit, Exception>[]> taskAwaiter)
    {
      this.Awaiter = taskAwaiter;
    }
  }

  [Serializable]
  internal sealed class AttachmentFilterAll : FSharpFunc<Attachment, bool>
  {
    public bool IncludeAll;

    [DebuggerNonUserCode]
    internal AttachmentFilterAll(
      bool flag)
    {
      this.IncludeAll = flag;
    }

    /// <summary>
    /// When IncludeAll is true, every attachment passes. Otherwise an attachment passes only where
    /// IsInlineAttachment returns false.
    /// </summary>
    public override bool Invoke(Attachment attachment)
    {
      if (IncludeAll)
        return true;
      return !ExchangeMessagesFetcher.IsInlineAttachment(attachment) ;
    }
  }

  [Serializable]
  internal sealed class AttachmentSaveJob : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;
    public string SavePath;
    public bool IncludeAll;
    public CancellationToken Token;
    public FSharpFunc<string, string> NameResolver;
    [DebuggerNonUserCode]
    internal AttachmentSaveJob(
      ExchangeMessagesFetcher context,
      ItemId itemId,
      string savePath,
      bool includeAll,
      CancellationToken token,
      FSharpFunc<string, string> nameResolver)
    {
      Context = context;
      ItemId = itemId;
      SavePath = savePath;
      IncludeAll = includeAll;
      Token = token;
      NameResolver = nameResolver;
    }

    /// <summary>
    /// Binds the message, builds its summary, then writes the attachments that pass the filter and
    /// returns the summary with the saved paths in attachment order.
    /// </summary>
    public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>
      Invoke(Unit _arg1)
    {
      EmailMessage message = EmailMessage.Bind(Context.Service, ItemId,

        Context.ItemProperties);
      // Checked after the bind, so a cancellation that happens during the service call stops the
      // job before any summary is built or file is written.
      Token.ThrowIfCancellationRequested();
      FetchedMessage fetched = ExchangeMessagesFetcher.BuildMessageSummary(Context.IncludeAttachments, message);
      AttachmentNamePairer pairer = new AttachmentNamePairer(NameResolver);

      string[] savedFiles;
      {
        AttachmentCollection attachments =
          message.Attachments;
        // SeqModule.Map and Filter are lazy, so no name is resolved and no file is written until
        // ToArray below. Names are then resolved one attachment at a time, interleaved with the
        // writes.
        IEnumerable<Tuple<Attachment, string>> namedAttachments
          = SeqModule.Map(pairer

            , SeqModule.Filter(new AttachmentFilterAll(IncludeAll), attachments) );

        IEnumerable<string> paths = SeqModule.Map(
          CreateAttachmentSaver(SavePath, Token, message), namedAttachments);

        // Forces the whole pipeline. If one write throws, later attachments are not attempted and
        // the exception leaves Invoke with no result.
        savedFiles = SeqModule.ToArray(paths);
      }

      Tuple<FetchedMessage, string[]> result = new Tuple<FetchedMessage, string[]>(fetched, savedFiles);
      return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>
            (FSharpOption<Tuple<FetchedMessage, string[]>>.Some(result));
    }
  }

  [Serializable]
  internal sealed partial class ItemBatchJob : FSharpFunc<Unit, Ply<Unit>>
  {
    /// <summary>
    /// Only the captured state of this job is declared here; its Invoke body lives in the other
    /// part of the partial class.
    /// </summary>
    public ExchangeMessagesFetcher Context;
    public ItemId[] ItemIds;
    public AfterFetchContext Target;
    public CancellationToken Token;
    [DebuggerNonUserCode]
    internal ItemBatchJob(
      ExchangeMessagesFetcher context,
      ItemId[] itemIds,
      AfterFetchContext target,
      CancellationToken cancellationToken)
    {
      Context = context;
      ItemIds = itemIds;
      Target = target;
      Token = cancellationToken;
    }
  }

  [Serializable]
  internal sealed class EmailAddressFormatter : FSharpFunc<EmailAddress, string>
  {
    [DebuggerNonUserCode]
    internal EmailAddressFormatter()
    {
    }

    /// <summary>
    /// A shared stateless instance, used where FormatEmailAddresses expects an FSharpFunc
    /// formatter.
    /// </summary>
    internal static readonly EmailAddressFormatter Instance = new EmailAddressFormatter();

    public override string Invoke(EmailAddress address)
    {
      return FormatEmailAddress(address) ;
    }
  }

  [Serializable]
  internal sealed class ServiceErrorSuppressor : FSharpFunc<Exception, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
  {
    [DebuggerNonUserCode]
    internal ServiceErrorSuppressor()
    {
    }

    internal static readonly ServiceErrorSuppressor Instance = new ServiceErrorSuppressor();

    /// <summary>
    /// Turns ErrorItemNotFound from the service into None, so a message the server no longer finds
    /// is skipped instead of failing the save.
    /// </summary>
    public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>
      Invoke(Exception exception)
    {
      ServiceResponseException ex = exception as ServiceResponseException;
      if (ex !=
          null && ex.ErrorCode == ServiceError.ErrorItemNotFound)
        return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(
          FSharpOption<Tuple<FetchedMessage, string[]>>.None);
      // Rethrows every other exception with its original stack trace intact.
      ExceptionDispatchInfo
        .Capture(exception)
        .Throw();
      // This default return is never reached, because Throw always throws; it only gives every
      // path through the method a return.
      Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>
        @default;
      @default = default(Ply<
        FSharpOption<Tuple<FetchedMessage, string[]>>>);

      return @default;
    }
  }

  [Serializable]
  internal sealed class AttachmentPresenceGuarded : FSharpFunc<Unit, Ply<bool>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;
    public bool IncludeAll;
    public CancellationToken Token;
    [DebuggerNonUserCode]
    internal AttachmentPresenceGuarded(
      ExchangeMessagesFetcher context,
      ItemId itemId,
      bool includeAll,
      CancellationToken cancellationToken)
    {
      Context = context;
      ItemId = itemId;
      IncludeAll = includeAll;
      Token = cancellationToken;
    }

    public override Ply<bool> Invoke(
      Unit unit)
    {
      // Cancellation is checked before the service call and outside tryWith, so the resulting
      // OperationCanceledException is raised directly, not through ServiceErrorFalseHandler.
      Token.ThrowIfCancellationRequested();

      return global::Ply.TplPrimitives.tryWith(new AttachmentPresenceCheck

        (Context, ItemId, IncludeAll) ,

      ServiceErrorFalseHandler.Instance);
    }
  }

  [Serializable]
  internal sealed class AttachmentNamePairer : FSharpFunc<Attachment, Tuple<Attachment, string>>
  {
    public FSharpFunc<string, string> NameResolver;

    [DebuggerNonUserCode]
    internal AttachmentNamePairer(FSharpFunc<string, string> nameResolver)
    {
      this.NameResolver = nameResolver;
    }

    /// <summary>
    /// Keeps each attachment paired with its resolved name so that AttachmentFileWriter receives
    /// both in a single argument.
    /// </summary>
    public override Tuple<Attachment, string> Invoke(Attachment attachment)
    {
      return new Tuple<Attachment, string>(attachment, ResolveAttachmentName(NameResolver, attachment));
    }
  }

  [Serializable]
  internal sealed class MessageFetchGuarded : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;

    public CancellationToken Token;
    [DebuggerNonUserCode]
    internal MessageFetchGuarded(
      ExchangeMessagesFetcher context,
      ItemId itemId,
      CancellationToken cancellationToken)
    {
      Context = context;
      ItemId = itemId;

      Token = cancellationToken;
    }

    public override Ply<FSharpOption<FetchedMessage>>
      Invoke(Unit _arg1)
    {
      // As in AttachmentPresenceGuarded, this check is outside tryWith, so cancellation is never
      // handled as a service error.
      Token.ThrowIfCancellationRequested();
      return global::Ply.TplPrimitives.tryWith(

        new MessageFetcher(Context, ItemId),

        ServiceErrorNoneHandler.Instance);
    }
  }

  [Serializable]
  internal sealed class ServiceErrorFalseHandler : FSharpFunc<Exception, Ply<bool>>
  {
    [DebuggerNonUserCode]
    internal ServiceErrorFalseHandler()
    {
    }

    internal static readonly ServiceErrorFalseHandler Instance = new ServiceErrorFalseHandler();

    /// <summary>
    /// Same rule as ServiceErrorSuppressor: a not-found item gives false (no attachments), and any
    /// other exception is rethrown with its stack trace.
    /// </summary>
    public override Ply<bool> Invoke(Exception exception)
    {
      ServiceResponseException ex = exception as ServiceResponseException;
      if (ex != null && ex.ErrorCode == ServiceError.ErrorItemNotFound)
        return new Ply<bool>(false);
      ExceptionDispatchInfo
        .Capture(exception)
        .Throw();
      Ply<bool> @default;
      @default = default(Ply<bool>);

      return @default;
    }
  }

  [Serializable]
  internal sealed class PropertyLookup : FSharpFunc<PropertyDefinitionBase, FSharpOption<string>>
  {
    public EmailMessage Message;

    [DebuggerNonUserCode]
    internal PropertyLookup(EmailMessage message)
    {
      this.Message = message;
    }

    /// <summary>
    /// The generic type is inferred as string from the out variable, so TryGetProperty reports
    /// success only when it can supply the value as a string.
    /// </summary>
    public override FSharpOption<string> Invoke(PropertyDefinitionBase property)
    {
      string obj = null;

      if (this.Message.TryGetProperty(property, out obj))
        return FSharpOption<string>.Some(obj);
      return FSharpOption<string>.None;

    }
  }

  [Serializable]
  internal sealed class ServiceErrorNoneHandler : FSharpFunc<Exception, Ply<FSharpOption<FetchedMessage>>>
  {
    [DebuggerNonUserCode]
    internal ServiceErrorNoneHandler()
    {
    }

    internal static readonly ServiceErrorNoneHandler Instance = new ServiceErrorNoneHandler();

    public override Ply<FSharpOption<FetchedMessage>>
      Invoke(Exception exception)
    {
      ServiceResponseException ex = exception as ServiceResponseException;
      if (ex != null && ex.ErrorCode == ServiceError.ErrorItemNotFound)
        return new Ply<FSharpOption<FetchedMessage>>(
          FSharpOption<FetchedMessage>.None);
      ExceptionDispatchInfo
        .Capture(exception)
        .Throw();
      Ply<FSharpOption<FetchedMessage>> @default;
      @default = default(Ply<FSharpOption<FetchedMessage>>);

      return @default;
    }
  }

  [Serializable]
  internal sealed class AttachmentFilterInverse : FSharpFunc<Attachment, bool>
  {
    public bool IncludeAll;

    [DebuggerNonUserCode]
    internal AttachmentFilterInverse(
      bool flag)
    {
      this.IncludeAll = flag;
    }

    /// <summary>
    /// When IncludeAll is true, every attachment passes, the same rule as AttachmentFilterAll. The
    /// two filters must agree.
    /// </summary>
    public override bool Invoke(Attachment attachment)
    {
      if (IncludeAll)
        return true;
      return !ExchangeMessagesFetcher.IsInlineAttachment(attachment)  ;
    }
  }

  [Serializable]
  internal sealed class ExtendedPropertyAdapter : FSharpFunc<ExtendedPropertyDefinition, FSharpOption<string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<PropertyDefinitionBase, FSharpOption<string>> Inner;

    [DebuggerNonUserCode]
    internal ExtendedPropertyAdapter(
      FSharpFunc<PropertyDefinitionBase, FSharpOption<string>> inner)
    {
      Inner = inner;
    }

    /// <summary>
    /// Only narrows the parameter type. An ExtendedPropertyDefinition is a PropertyDefinitionBase,
    /// so the call passes straight through to Inner.
    /// </summary>
    public override FSharpOption<string>
      Invoke(ExtendedPropertyDefinition property)
    {
      return Inner.Invoke
            (property);
    }
  }

  [Serializable]
  internal sealed class MarkAsReadInvoker :
    OptimizedClosures.FSharpFunc<CancellationToken, ItemId, Task<FSharpResult<Unit, Exception>>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IMessagesService<Folder, ItemId>
      Source;

    [DebuggerNonUserCode]
    internal MarkAsReadInvoker(
      IMessagesService<Folder, ItemId>
        source)
    {
      Source = source;
    }

    /// <summary>
    /// Both arguments arrive in a single call through the optimized two-argument closure and are
    /// forwarded unchanged; any error arrives in the returned result or task.
    /// </summary>
    public override Task<FSharpResult<Unit, Exception>>
      Invoke(CancellationToken token,
        ItemId itemId)
    {
      return Source.MarkAsReadAsync(token,  itemId);
    }
  }

  [Serializable]
  internal sealed class AttachmentSaveGuarded : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
  {
    public ExchangeMessagesFetcher Context;
    public ItemId ItemId;
    public string SavePath;
    public bool IncludeAll;
    public CancellationToken Token;
    [DebuggerNonUserCode]
    internal AttachmentSaveGuarded(
      ExchangeMessagesFetcher context,
      ItemId itemId,
      string savePath,
      bool includeAll,
      CancellationToken token)
    {
      Context = context;
      ItemId = itemId;
      SavePath = savePath;
      IncludeAll = includeAll;
      Token = token;
    }

    public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>
      Invoke(Unit _arg1)
    {
      Token.ThrowIfCancellationRequested();
      // Built anew on each invocation with an empty seed, so whatever the resolver remembers about
      // names stays within one message's save. It is not shared across messages.
      FSharpFunc<string, string> deduplicator = Sanitizer.createFilenameDeduplicator(SeqModule.Empty<string>());
      return global::Ply.TplPrimitives.tryWith(
        new AttachmentSaveJob(Context, ItemId, SavePath, IncludeAll, Token, deduplicator),
        ServiceErrorSuppressor.Instance);
    }
  }

  [Serializable]
  internal sealed class AttachmentFileWriter : FSharpFunc<Tuple<Attachment, string>, string>
  {
    public string SavePath;
    public CancellationToken Token;
    public EmailMessage Message;

    [DebuggerNonUserCode]
    internal AttachmentFileWriter(string savePath, CancellationToken token, EmailMessage message)
    {
      SavePath = savePath;
      Token = token;
      Message = message;
    }

    /// <summary>
    /// Writes one attachment under SavePath and returns the full path it used.
    /// </summary>
    public override string Invoke(Tuple<Attachment, string> namedAttachment)
    {
      Attachment attachment = namedAttachment.Item1;
      string name = namedAttachment.Item2;
      Token.ThrowIfCancellationRequested();
      // If name is a rooted path, Path.Combine returns name alone, and IsInsideFolder then rejects
      // it.
      string path = Path.Combine(SavePath, name);
      string result;
      try
      {
        // For example, with SavePath "C:\out" and name "..\x.txt", the full path is "C:\x.txt".
        // That path does not start with "C:\out\", so the IOException is thrown and then wrapped
        // by the catch below.
        if (!IsInsideFolder(SavePath, path))
        {
          throw new IOException($"attachment name leads outside of the target folder: {name}");
        }

        if (attachment is FileAttachment fileAttachment)
        {
          fileAttachment.Load(path);
        }
        else if (attachment is ItemAttachment itemAttachment)
        {
          // Item attachments have no file content of their own, so their MIME content is loaded
          // and written out as bytes. File.WriteAllBytes replaces any file already at that path.
          itemAttachment.Load(ItemSchema.MimeContent);
          File.WriteAllBytes(path, itemAttachment.Item.MimeContent.Content);
        }
        else
        {
          // Sits inside the try, so whatever this raises is wrapped with the subject and name like
          // any other failure.
          Helper.systemfail<Unit>($"kind of attachment  { attachment.GetType().FullName }");
        }

        result = path;
      }
      catch (Exception ex) when (!(ex is OperationCanceledException))
      {
        throw new QuotedValueException(Message.Subject, name, ex);
      }

      return result;
    }

    private static bool IsInsideFolder(string folder, string path)
    {
      // An empty or null folder is taken to be the current directory.
      string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
      // Adding a trailing separator keeps sibling folders from matching by prefix. Without it,
      // "C:\out" would accept "C:\outside\a.txt".
      if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())
          && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
      {
        root += Path.DirectorySeparatorChar;
      }

      // Both paths are normalized with GetFullPath before the comparison, so ".." segments are
      // resolved first. Case is ignored in the comparison.
      return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
  }

  [Serializable]
  internal sealed class DeleteItemInvoker :
    OptimizedClosures.FSharpFunc<CancellationToken, ItemId, Task<FSharpResult<Unit, Exception>>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IMessagesService<Folder, ItemId>
      Source;

    [DebuggerNonUserCode]
    internal DeleteItemInvoker(
      IMessagesService<Folder, ItemId>
        source)
    {
      Source = source;
    }

    /// <summary>
    /// Forwards to Source.DeleteAsync in the same two-argument form as MarkAsReadInvoker.
    /// </summary>
    public override Task<FSharpResult<Unit, Exception>>
      Invoke(CancellationToken token,
        ItemId itemId)
    {
      return Source.DeleteAsync(token,  itemId);
    }
  }
}
