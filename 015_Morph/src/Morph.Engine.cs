using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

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
