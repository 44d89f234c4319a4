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
        global::Morph.FSContracts.Field messageIdsField = ((global::Morph.CSContracts.MetaDataset)((global::Morph.CSContracts.Actions.ActionBase)action).FirstInput).Dataset.GetField(messageIdsColumn);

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
            default: throw new global::Morph.CSContracts.UnsupportedEnumValueException(failureOption);
        }

        global::Morph.CSContracts.EmailCommandType commandType = action.CommandType;

        global::EmailFolderRef folderAction;
        switch (commandType)
        {
            // The four mark and delete commands map to fixed cases. Only moving carries a folder
            // definition, the destination.
            case global::Morph.CSContracts.EmailCommandType.MarkAsReadCommand: folderAction = global::EmailFolderRef.Unassigned2; break;
            case global::Morph.CSContracts.EmailCommandType.MarkAsUnreadCommand: folderAction = global::EmailFolderRef.Standard2; break;
            case global::Morph.CSContracts.EmailCommandType.MarkAsDeletedCommand: folderAction = global::EmailFolderRef.Alternate2; break;
            case global::Morph.CSContracts.EmailCommandType.PermanentlyDeleteCommand: folderAction = global::EmailFolderRef.Fallback2; break;
            case global::Morph.CSContracts.EmailCommandType.MoveToFolderCommand:
                // The source folder was already built above, so reusing useInbox and folderName
                // for the destination here cannot change it; moving this reassignment above the
                // source folder's creation would make both folders the destination.
                useInbox = action.CommandMoveToFolder.UseInboxAsDestination;
                folderName = action.CommandMoveToFolder.DestinationFolderName;
                folderAction = global::EmailFolderRef.Custom(global::Morph.Engine.Email.EmailFolderDefinition.Create(action, useInbox, folderName));
                break;
            default: throw new global::Morph.CSContracts.UnsupportedEnumValueException(commandType);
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

[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class SshCommandRunner
{
    /// <summary>
    /// Runs the action's commands over SSH through the required SSH connector and blocks until they
    /// finish. The commands are either evaluated as a global formula or taken as text with module
    /// parameters inserted.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
    internal static global::Morph.Engine.Types.ActionResult RunSshCommand(global::Morph.Engine.EvaluationContext evalContext, global::Morph.CSContracts.Actions.SshCommandAction action)
    {
        global::Morph.CSContracts.DataConnectors.SshDataConnector connector = evalContext.RequireConnector<global::Morph.CSContracts.DataConnectors.SshDataConnector>(action);

        global::Morph.DataDrivers.Ssh.SshCommandDriver driver = new global::Morph.DataDrivers.Ssh.SshCommandDriver(connector);

        global::System.Threading.CancellationToken cancellationToken = evalContext.CancellationToken;

        var warnings = new global::System.Collections.Generic.List<string>();

        string commands;

        if (action.UseCalculatedCommands)
        {
            global::System.Tuple<global::Morph.DataServices.Expressions.GlobalFormula, string[]> parsed = global::Morph.Engine.Expressions.Formula.parseGlobalWithWarnings(action, evalContext.Model, action.Commands);
            string[] parseWarnings = parsed.Item2;
            global::Morph.DataServices.Expressions.GlobalFormula formula = parsed.Item1;
            global::Morph.FSContracts.Cell result = formula.Execute.Invoke();
            warnings.AddRange(parseWarnings);
            // Tag 0 is the error case of the cell, and its text becomes the exception message. The
            // parse warnings have already been collected at this point, but they are lost with the
            // throw.
            if (result.Tag == 0) throw new global::System.Exception(((global::Morph.FSContracts.Cell.Error)result).Item);
            commands = result.Content;
        }
        else
        {
            commands = ((global::Morph.CSContracts.Actions.ActionBase)action).Module.Parameters.InsertInText(action.Commands, true, null);
        }

        global::Microsoft.FSharp.Control.FSharpAsync<global::Morph.FSContracts.Field[]> dataSrcAsync = global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask<global::Morph.FSContracts.Field[]>(driver.ExecuteCommandAsync(commands, action.HaltIfExitCodeIsNotZero, action.CaptureOutput, cancellationToken));

        // A timeout of -1 means Async.RunSynchronously waits without limit. Only the cancellation
        // token, which is also passed to the driver, can end the wait early.
        global::Morph.FSContracts.Field[] outputFields = global::Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<global::Morph.FSContracts.Field[]>(dataSrcAsync, global::Microsoft.FSharp.Core.FSharpOption<int>.Some(-1), global::Microsoft.FSharp.Core.FSharpOption<global::System.Threading.CancellationToken>.Some(cancellationToken));

        // Without captured output, the action passes its first input's fields through unchanged.
        global::Morph.FSContracts.Field[] returnedFields = action.CaptureOutput ? outputFields : ((global::Morph.CSContracts.MetaDataset)((global::Morph.CSContracts.Actions.ActionBase)action).FirstInput).Dataset.Fields;

        // Only parse warnings from calculated commands are reported here. The typed warning list
        // is always empty.
        return new global::Morph.Engine.Types.ActionResult(returnedFields, warnings.ToArray(), new global::Morph.CSContracts.Errors.Warning[] { }, null);
    }
}

internal static partial class LicenseKeys2
{
    /// <summary>
    /// Returns the one shared pattern instance on every call, so no new Regex is built per parse.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::System.Text.RegularExpressions.Regex KeyPattern { get { return global::Patterns.Pattern; } }

    internal static global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string> ParseSignatureHashes(string str)
    {
        // This is a cheap pre-check before the regex: a null string, or one lacking either marker
        // used by the account form of BuildIdentityKey, gets the same error as a regex mismatch.
        if (str == null || str.IndexOf(global::StringLookup.LookupString(-1667717018)) == -1 || str.IndexOf(global::StringLookup.LookupString(-1667716729)) == -1)
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewError(global::StringLookup.LookupString(-1667716630));
        }

        global::System.Text.RegularExpressions.Match licence_text_match = KeyPattern.Match(str);

        return licence_text_match.Success ? global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewOk(new global::Morph.Engine.Licensing.SignatureHashes(licence_text_match.Groups[global::StringLookup.LookupString(-1667716836)].Value, licence_text_match.Groups[global::StringLookup.LookupString(-1667716850)].Value))

            :

            global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewError(global::StringLookup.LookupString(-1667716630));
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
    internal static bool VerifySignature(string crypto_part, string campaign_name, string target_phrase)
    {
        // The hashes are derived from the given values in the same way as the account form of
        // BuildIdentityKey derives them.
        global::AccountId account = global::AccountId.Create(crypto_part, campaign_name);

        // The comparison below goes position by position, so the domain hash and account hash must
        // sit in the same slots that ParseSignatureHashes fills from its two named groups.
        var my_hashes = new global::Morph.Engine.Licensing.SignatureHashes(account.HashedDomain, account.HashedAccount);

        global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string> target_hashes_r = ParseSignatureHashes(target_phrase);

        // A target that fails to parse yields false rather than an error. A parsed value is
        // compared structurally through the generic equality comparer.
        return target_hashes_r.IsOk ? target_hashes_r.ResultValue.Equals(my_hashes, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer) : false;
    }
}
