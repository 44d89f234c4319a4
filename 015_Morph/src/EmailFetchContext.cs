// The record that stood in Morph.Engine.cs beside the SSH command runner and the licence keys, moved here unchanged
// but for the e-mail command cases FromCommand reads, which this version names MarkAsReadCommand, MarkAsUnreadCommand,
// MarkAsDeletedCommand, PermanentlyDeleteCommand and MoveToFolderCommand (read as the built MarkAsRead, MarkAsUnread,
// Delete, DeletePermanently and MoveToFolder) and UnsupportedEnumValueException, read in its namespace
// Morph.CSContracts.Exceptions; the e-mail command runner (EmailWorkflows.cs) reads it, and the rest of
// Morph.Engine.cs stays out of the build (licensing rule).
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds everything one bulk message command needs: the e-mail connector, the source folder, the
/// field that holds message ids, what to do to each message, and how to react to a failed message.
/// Equality and hashing cover all five fields.
/// </summary>
[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
internal sealed class EmailFetchContext : global::System.IEquatable<EmailFetchContext>, global::System.Collections.IStructuralEquatable
{
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> connectorBacking;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.Engine.Email.EmailFolderDefinition folderBacking;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.FSContracts.Field fieldBacking;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::EmailFolderRef actionBacking;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Morph.Engine.Email.MessageFailureHandling failureBacking;

    internal EmailFetchContext(global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> connector, global::Morph.Engine.Email.EmailFolderDefinition folderDefinition, global::Morph.FSContracts.Field field, global::EmailFolderRef action, global::Morph.Engine.Email.MessageFailureHandling failureHandling)
    {
        this.connectorBacking = connector;
        this.folderBacking = folderDefinition;
        this.fieldBacking = field;
        this.actionBacking = action;
        this.failureBacking = failureHandling;
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    internal global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> Connector { [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                                                                                                                                                                                                                                           get { return this.connectorBacking; } }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    internal global::Morph.Engine.Email.EmailFolderDefinition FolderDefinition { [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                                                                    get { return this.folderBacking; } }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    internal global::Morph.FSContracts.Field Field { [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                                                   get { return this.fieldBacking; } }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    internal global::EmailFolderRef Action { [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                                             get { return this.actionBacking; } }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    internal global::Morph.Engine.Email.MessageFailureHandling FailureHandling { [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                                                                     get { return this.failureBacking; } }

    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<EmailFetchContext, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<EmailFetchContext, string>, global::Microsoft.FSharp.Core.Unit, string, string, EmailFetchContext>(global::StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    public int GetHashCode(global::System.Collections.IEqualityComparer hashingComparer)
    {
        int hash = 0;

        // Fields are folded in reverse declaration order, starting from the failure handling and
        // ending with the connector. Each step adds the constant to the field hash plus (hash <<
        // 6) + (hash >> 2) of the running value; for hash = 4 that shift term is 256 + 1 = 257.
        // Any field added to equality must also be folded in here, or equal values could hash
        // differently.
        hash = -1640531527 + ((int)this.failureBacking + ((hash << 6) + (hash >> 2)));

        hash = -1640531527 + (this.actionBacking.GetHashCode(hashingComparer) + ((hash << 6) + (hash >> 2)));

        hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.FSContracts.Field>(hashingComparer, this.fieldBacking) + ((hash << 6) + (hash >> 2)));

        hash = -1640531527 + (this.folderBacking.GetHashCode(hashingComparer) + ((hash << 6) + (hash >> 2)));

        hash = -1640531527 + (this.connectorBacking.GetHashCode(hashingComparer) + ((hash << 6) + (hash >> 2)));

        return hash;
    }

    public sealed override int GetHashCode()
    {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// A null argument gives false. Fields are compared in declaration order, and the comparison
    /// stops at the first mismatch.
    /// </summary>
    internal bool StructurallyEquals(EmailFetchContext obj, global::System.Collections.IEqualityComparer hashingComparer)
    {
        if (obj == null) return false;

        global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> thisConnector = this.connectorBacking;
        global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> otherConnector = obj.connectorBacking;

        if (!thisConnector.Equals((object)otherConnector, hashingComparer)) return false;

        global::Morph.Engine.Email.EmailFolderDefinition thisFolder = this.folderBacking;
        global::Morph.Engine.Email.EmailFolderDefinition otherFolder = obj.folderBacking;

        if (!thisFolder.Equals(otherFolder, hashingComparer)) return false;

        if (!global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.FSContracts.Field>(hashingComparer, this.fieldBacking, obj.fieldBacking)) return false;

        global::EmailFolderRef thisAction = this.actionBacking;
        global::EmailFolderRef otherAction = obj.actionBacking;

        if (!thisAction.StructurallyEquals(otherAction, hashingComparer)) return false;

        return this.failureBacking == obj.failureBacking;
    }

    public bool Equals(object obj, global::System.Collections.IEqualityComparer hashingComparer)
    {
        EmailFetchContext y = obj as EmailFetchContext;
        // Any object that is not an EmailFetchContext, including null, compares unequal.
        return y == null ? false : this.StructurallyEquals(y, hashingComparer);
    }

    /// <summary>
    /// Accepts only mark-or-delete and move-to-folder commands. Any other command type fails with a
    /// formatted message that names its full type name, and each of the three lookups below applies
    /// the same check again.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
    internal static EmailFetchContext FromCommand(global::Morph.Engine.EvaluationContext evalContext, global::Morph.CSContracts.Actions.EmailCommandAction action)
    {
        global::Morph.CSContracts.Commands.EmailCommandBase command = action.Command;

        string messageIdsColumn;

        if (command is global::Morph.CSContracts.Commands.EmailCommandMarkDelete) messageIdsColumn = ((global::Morph.CSContracts.Commands.EmailCommandMarkDelete)command).MessageIdsColumnName;

        else if (command is global::Morph.CSContracts.Commands.EmailCommandMoveToFolder) messageIdsColumn = ((global::Morph.CSContracts.Commands.EmailCommandMoveToFolder)command).MessageIdsColumnName;

        else messageIdsColumn = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<string, string>, string>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(global::StringLookup.LookupString(-1667697182))).Invoke(command.GetType().FullName);

        // The message ids come from a named column of the action's first input dataset.
        global::Morph.FSContracts.Field messageIdsField = ((action).FirstInput).Dataset.GetField(messageIdsColumn);

        command = action.Command;

        global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText> sourceFolderSpec;

        if (command is global::Morph.CSContracts.Commands.EmailCommandMarkDelete)
        {
            global::Morph.CSContracts.Commands.EmailCommandMarkDelete markDelete = (global::Morph.CSContracts.Commands.EmailCommandMarkDelete)command;
            sourceFolderSpec = new global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>(markDelete.UseInbox, markDelete.FolderName);
        }
        else if (command is global::Morph.CSContracts.Commands.EmailCommandMoveToFolder)
        {
            global::Morph.CSContracts.Commands.EmailCommandMoveToFolder moveToFolder = (global::Morph.CSContracts.Commands.EmailCommandMoveToFolder)command;
            sourceFolderSpec = new global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>(moveToFolder.UseInboxAsSource, moveToFolder.SourceFolderName);
        }
        else sourceFolderSpec = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<string, global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>>, global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>>, global::Microsoft.FSharp.Core.Unit, string, global::System.Tuple<bool, global::Morph.CSContracts.TypifiedText>, string>(global::StringLookup.LookupString(-1667697182))).Invoke(command.GetType().FullName);

        bool useInbox = sourceFolderSpec.Item1;

        global::Morph.CSContracts.TypifiedText folderName = sourceFolderSpec.Item2;

        global::Morph.Engine.Email.EmailFolderDefinition sourceFolder = global::Morph.Engine.Email.EmailFolderDefinition.Create(action, useInbox, folderName);

        command = action.Command;

        global::Morph.CSContracts.EmailCommandFailureOption failureOption;

        if (command is global::Morph.CSContracts.Commands.EmailCommandMarkDelete) failureOption = ((global::Morph.CSContracts.Commands.EmailCommandMarkDelete)command).FailureOption;

        else if (command is global::Morph.CSContracts.Commands.EmailCommandMoveToFolder) failureOption = ((global::Morph.CSContracts.Commands.EmailCommandMoveToFolder)command).FailureOption;

        else failureOption = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Morph.CSContracts.EmailCommandFailureOption>, global::Morph.CSContracts.EmailCommandFailureOption>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Morph.CSContracts.EmailCommandFailureOption>, global::Microsoft.FSharp.Core.Unit, string, global::Morph.CSContracts.EmailCommandFailureOption, string>(global::StringLookup.LookupString(-1667697182))).Invoke(command.GetType().FullName);

        global::Morph.Engine.Email.MessageFailureHandling failureHandling;
        // This is a one-to-one mapping. An enum value outside the three known options throws
        // instead of picking a default.
        switch (failureOption)
        {
            case global::Morph.CSContracts.EmailCommandFailureOption.Fail: failureHandling = global::Morph.Engine.Email.MessageFailureHandling.Fail; break;
            case global::Morph.CSContracts.EmailCommandFailureOption.Warn: failureHandling = global::Morph.Engine.Email.MessageFailureHandling.Warn; break;
            case global::Morph.CSContracts.EmailCommandFailureOption.AddColumnWithResult: failureHandling = global::Morph.Engine.Email.MessageFailureHandling.Result; break;
            default: throw new global::Morph.CSContracts.Exceptions.UnsupportedEnumValueException(failureOption);
        }

        global::Morph.CSContracts.EmailCommandType commandType = action.CommandType;

        global::EmailFolderRef folderAction;
        switch (commandType)
        {
            // The four mark and delete commands map to fixed cases. Only moving carries a folder
            // definition, the destination.
            case global::Morph.CSContracts.EmailCommandType.MarkAsRead: folderAction = global::EmailFolderRef.Unassigned2; break;
            case global::Morph.CSContracts.EmailCommandType.MarkAsUnread: folderAction = global::EmailFolderRef.Standard2; break;
            case global::Morph.CSContracts.EmailCommandType.Delete: folderAction = global::EmailFolderRef.Alternate2; break;
            case global::Morph.CSContracts.EmailCommandType.DeletePermanently: folderAction = global::EmailFolderRef.Fallback2; break;
            case global::Morph.CSContracts.EmailCommandType.MoveToFolder:
                // The source folder was already built above, so reusing useInbox and folderName
                // for the destination here cannot change it; moving this reassignment above the
                // source folder's creation would make both folders the destination.
                useInbox = action.CommandMoveToFolder.UseInboxAsDestination;
                folderName = action.CommandMoveToFolder.DestinationFolderName;
                folderAction = global::EmailFolderRef.Custom(global::Morph.Engine.Email.EmailFolderDefinition.Create(action, useInbox, folderName));
                break;
            default: throw new global::Morph.CSContracts.Exceptions.UnsupportedEnumValueException(commandType);
        }

        // The connector is resolved last, so invalid command settings fail before any connector
        // lookup.
        global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector> connector = evalContext.RequireConnector<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector>(action);

        return new EmailFetchContext(connector, sourceFolder, messageIdsField, folderAction, failureHandling);
    }

    public bool Equals(EmailFetchContext other)
    {
        // This typed overload uses F# ER equality for the connector and field rather than a
        // supplied comparer, so it can differ from Equals(object, IEqualityComparer) on values
        // such as NaN.
        return other == null ? false : ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpChoice<global::Morph.CSContracts.DataConnectors.GmailDataConnector, global::Morph.CSContracts.DataConnectors.EmailDataConnector, global::Morph.CSContracts.DataConnectors.ExchangeDataConnector>>(this.connectorBacking, other.connectorBacking) ? this.folderBacking.Equals(other.folderBacking) : false) ? (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.FSContracts.Field>(this.fieldBacking, other.fieldBacking) ? (this.actionBacking.Equals(other.actionBacking) ? this.failureBacking == other.failureBacking : false) : false) : false);
    }

    public sealed override bool Equals(object obj)
    {
        EmailFetchContext y;
        return (y = obj as EmailFetchContext) == null ? false : this.Equals(y);
    }
}
