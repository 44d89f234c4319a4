/*
 * Factory helpers that build an ActionResult from fields and optional warnings or a disposal. Each
 * fills the parts it is not given with empty arrays and a null disposal.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Common;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Types
{
    public static class ActionResultModule
    {
        /// <summary>
        /// Plain string warnings go in the second slot, and the Warning array stays empty.
        /// </summary>
        public static ActionResult create(string[] warnings, Field[] fields)
        {
            return new ActionResult(fields, warnings, new Warning[0], null);
        }

        public static ActionResult fromFields(Field[] fields)
        {
            return new ActionResult(fields, new string[0], new Warning[0], null);
        }

        public static ActionResult fromActionInput(ActionBase action)
        {
            return new ActionResult(action.FirstInput.Dataset.Fields, new string[0], new Warning[0], null);
        }

        public static ActionResult fromActionInputWithWarnings(ActionBase action, string[] warnings)
        {
            return new ActionResult(action.FirstInput.Dataset.Fields, warnings, new Warning[0], null);
        }

        public static ActionResult fromImportResult(ImportResult result)
        {
            // Takes the import's single dataset as the fields and carries its warnings along.
            return new ActionResult(result.SingleDataset(), result.WarningsArray, new Warning[0], null);
        }

        public static ActionResult createDisposal(ActionDisposal disposal, Field[] fields)
        {
            // The only factory that wraps a disposal in Some; the others pass null, which F# reads
            // as None.
            return new ActionResult(fields, new string[0], new Warning[0], FSharpOption<ActionDisposal>.Some(disposal));
        }

        /// <summary>
        /// Unlike create, this fills the Warning array and leaves the string warnings empty.
        /// </summary>
        public static ActionResult createNested(Warning[] warnings, Field[] fields)
        {
            return new ActionResult(fields, new string[0], warnings, null);
        }
    }
}
