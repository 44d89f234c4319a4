using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Ply;
using E = Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

using F = Morph.FSContracts;
using Morph.Engine;
using Morph.Engine.Email;
using Morph.Engine.Types;
using M = Morph.CSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.CSContracts.Database;
using Morph.CSContracts.Exceptions;

/// <summary>
/// Record of the email-fetch settings, with structural equality, hashing and ordering over the
/// folder, filter, search mode, message-id flag, attachment options and after-fetch option.
/// </summary>
[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
[Serializable]
internal sealed class AfterFetchContext : IEquatable<AfterFetchContext>, IComparable<AfterFetchContext>, IComparable, IStructuralEquatable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal EmailFolderDefinition FolderDefinition;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal MessagesFilter FilterValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal MessagesSearchMode SearchModeValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool FetchMessageIdValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<FetchOptions> AttachmentOptionsValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal AfterFetchEmailOption AfterFetchValue;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    internal EmailFolderDefinition Folder
    {
        [DebuggerNonUserCode]
        get
        {
            return this.FolderDefinition;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    internal MessagesFilter Filter
    {
        [DebuggerNonUserCode]
        get
        {
            return this.FilterValue;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    internal MessagesSearchMode SearchMode
    {
        [DebuggerNonUserCode]
        get
        {
            return this.SearchModeValue;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    internal bool FetchMessageId
    {
        [DebuggerNonUserCode]
        get
        {
            return this.FetchMessageIdValue;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 4)]
    internal FSharpOption<FetchOptions> AttachmentOptions
    {
        [DebuggerNonUserCode]
        get
        {
            return this.AttachmentOptionsValue;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 5)]
    internal AfterFetchEmailOption AfterFetch
    {
        [DebuggerNonUserCode]
        get
        {
            return this.AfterFetchValue;
        }
    }

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AfterFetchContext, string>>(new PrintfFormat<FSharpFunc<AfterFetchContext, string>, Unit, string, string, AfterFetchContext>(StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    public int CompareTo(AfterFetchContext other)
    {
        if (this != null)
        {
            if (other != null)
            {
                int result = this.FolderDefinition.CompareTo(other.FolderDefinition, LanguagePrimitives.GenericComparer);
                if (result < 0)
                {
                    return result;
                }
                if (result > 0)
                {
                    return result;
                }
                result = this.FilterValue.CompareTo(other.FilterValue, LanguagePrimitives.GenericComparer);
                if (result < 0)
                {
                    return result;
                }
                return RecordComparer.Compare(this, other, result, null);
            }
            return 1;
        }
        if (other != null)
        {
            return -1;
        }
        return 0;
    }

    public int CompareTo(object obj)
    {
        return CompareTo((AfterFetchContext)obj);
    }

    public int CompareTo(object obj, IComparer comparer)
    {
        AfterFetchContext other = (AfterFetchContext)obj;
        if (this != null)
        {
            if (other != null)
            {
                int result = this.FolderDefinition.CompareTo(other.FolderDefinition, comparer);
                if (result < 0)
                {
                    return result;
                }
                if (result > 0)
                {
                    return result;
                }
                return RecordComparer.Compare(comparer, this, other, null);
            }
            return 1;
        }
        if (other != null)
        {
            return -1;
        }
        return 0;
    }

    public int GetHashCode(IEqualityComparer comparer)
    {
        if (this != null)
        {
            int hash = 0;
            // Fields are folded from last to first, each step mixing in the shifted running hash.
            // Overflow wraps because C# arithmetic is unchecked by default. Records equal under
            // EqualsWithComparer hash alike for the same comparer.
            hash = -1640531527 + ((int)this.AfterFetchValue + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<FetchOptions>>(comparer, this.AttachmentOptionsValue) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((this.FetchMessageIdValue ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.SearchModeValue.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (this.FilterValue.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
            return -1640531527 + (this.FolderDefinition.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
        }
        return 0;
    }

    public sealed override int GetHashCode()
    {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    internal bool EqualsWithComparer(AfterFetchContext other, IEqualityComparer comparer)
    {
        if (this != null)
        {
            if (other != null)
            {
                EmailFolderDefinition folder = this.FolderDefinition;
                EmailFolderDefinition otherFolder = other.FolderDefinition;
                // Fields are checked in declaration order, and the first mismatch returns false.
                // Both sides being null counts as equal.
                if (folder.Equals(otherFolder, comparer))
                {
                    MessagesFilter filter = this.FilterValue;
                    MessagesFilter otherFilter = other.FilterValue;
                    if (filter.Equals(otherFilter, comparer))
                    {
                        MessagesSearchMode searchMode = this.SearchModeValue;
                        MessagesSearchMode otherSearchMode = other.SearchModeValue;
                        if (searchMode.Equals(otherSearchMode, comparer))
                        {
                            if (this.FetchMessageIdValue == other.FetchMessageIdValue)
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<FetchOptions>>(comparer, this.AttachmentOptionsValue, other.AttachmentOptionsValue))
                                {
                                    return this.AfterFetchValue == other.AfterFetchValue;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return other == null;
    }

    public bool Equals(object obj, IEqualityComparer comparer)
    {
        // Null or an object of another type is never equal.
        AfterFetchContext other = obj as AfterFetchContext;
        if (other != null)
        {
            return this.EqualsWithComparer(other, comparer);
        }
        return false;
    }

    /// <summary>
    /// Values are stored exactly as given. Checks such as the folder-name check happen only in
    /// FromAction.
    /// </summary>
    internal AfterFetchContext(EmailFolderDefinition folder, MessagesFilter filter, MessagesSearchMode searchMode, bool fetchMessageId, FSharpOption<FetchOptions> attachmentOptions, AfterFetchEmailOption afterFetch)
    {
        this.FolderDefinition = folder;
        this.FilterValue = filter;
        this.SearchModeValue = searchMode;
        this.FetchMessageIdValue = fetchMessageId;
        this.AttachmentOptionsValue = attachmentOptions;
        this.AfterFetchValue = afterFetch;
    }

    /// <summary>
    /// Builds the context from the action's current settings. Text and number settings are
    /// evaluated against the action itself.
    /// </summary>
    internal static AfterFetchContext FromAction(FetchEmailAction action)
    {
        FSharpOption<FetchOptions> attachmentOptions;
        // Attachment options exist only when attachments are not ignored. The folder path is
        // resolved against the action, so the stored path is absolute.
        if (action.AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
        {
            attachmentOptions = FSharpOption<FetchOptions>.Some(new FetchOptions(action.AttachmentsMode, action.AttachmentsFolderPath.GetAbsolutePathValue(action.Project, action.Module.Parameters, action.FirstInput), action.EnableImagesInAttachments));
        }
        else
        {
            attachmentOptions = null;
        }
        EmailFolderDefinition emailFolderDefinition;
        // FetchFromInbox takes priority, so FolderName is neither read nor checked when it is set.
        if (action.FetchFromInbox)
        {
            emailFolderDefinition = EmailFolderDefinition.Inbox;
        }
        else
        {
            string folderName = action.FolderName.GetTextValue(action);
            // A null, empty or whitespace-only folder name throws rather than naming a custom
            // folder.
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new Exception(StringLookup.LookupString(-1667697946));
            }
            emailFolderDefinition = EmailFolderDefinition.NewCustom(folderName);
        }
        MessagesReadStateFilter readState = action.FetchUnreadOnly ? MessagesReadStateFilter.Unread : MessagesReadStateFilter.Any;
        FSharpOption<string> senderFilter = null;
        if (action.PreFilterBySender)
        {
            string senderText = action.SenderContainsText.GetTextValue(action);
            // A filter is set only when its pre-filter flag is on and the text is non-empty.
            // Unlike the folder name, whitespace-only text is still kept as a filter.
            if (!string.IsNullOrEmpty(senderText))
            {
                senderFilter = FSharpOption<string>.Some(senderText);
            }
        }
        FSharpOption<string> subjectFilter = null;
        if (action.PreFilterBySubject)
        {
            string subjectText = action.SubjectContainsText.GetTextValue(action);
            if (!string.IsNullOrEmpty(subjectText))
            {
                subjectFilter = FSharpOption<string>.Some(subjectText);
            }
        }
        MessagesFilter messagesFilter = new MessagesFilter(readState, senderFilter, subjectFilter);
        MessagesSearchMode messagesSearchMode;
        switch (action.FetchMode)
        {
            case FetchEmailMode.LastMessages:
                int? lastMessages = action.LastMessages.GetIntValue(action);
                // An unset count becomes 0. For example, FetchByLastMessages with no LastMessages
                // value yields NewLastMessages(0), and LastHours behaves the same way.
                messagesSearchMode = MessagesSearchMode.NewLastMessages(lastMessages ?? 0);
                break;
            case FetchEmailMode.LastHours:
                int? lastHours = action.LastHours.GetIntValue(action);
                messagesSearchMode = MessagesSearchMode.NewLastHours(lastHours ?? 0);
                break;
            default:
                // Only the two fetch modes above are supported. Any other FetchMode value makes
                // the whole context fail to build.
                throw new UnsupportedEnumValueException(action.FetchMode);
        }
        return new AfterFetchContext(emailFolderDefinition, messagesFilter, messagesSearchMode, action.FetchMessageId, attachmentOptions, action.AfterFetchOption);
    }

    internal bool HasAttachmentOptions()
    {
        // FSharpOption represents None as null, so a null field means DoNotFetch was
        // chosen.
        if (this.AttachmentOptionsValue == null)
        {
            return false;
        }
        return true;
    }

    public bool Equals(AfterFetchContext other)
    {
        if (this != null)
        {
            if (other != null)
            {
                if (this.FolderDefinition.Equals(other.FolderDefinition))
                {
                    if (this.FilterValue.Equals(other.FilterValue))
                    {
                        if (this.SearchModeValue.Equals(other.SearchModeValue))
                        {
                            if (this.FetchMessageIdValue == other.FetchMessageIdValue)
                            {
                                // Attachment options are compared with F# ER equality, while the
                                // other fields use their own Equals.
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<FetchOptions>>(this.AttachmentOptionsValue, other.AttachmentOptionsValue))
                                {
                                    return this.AfterFetchValue == other.AfterFetchValue;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return other == null;
    }

    public sealed override bool Equals(object obj)
    {
        AfterFetchContext other = obj as AfterFetchContext;
        if (other != null)
        {
            return this.Equals(other);
        }
        return false;
    }
}
