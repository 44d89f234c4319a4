/*
 * Carries the outcome of running an action: the output fields, plain-text warnings, warnings
 * already built with locations, and an optional disposal. The object only stores and exposes these
 * values. CollectAllWarnings merges the two warning lists into one array and turns each plain
 * string into a located warning.
 */
using System;
using System.Linq;

using Microsoft.FSharp.Core;

using Morph.CSContracts.Locations;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Errors;
using Morph.FSContracts.Translation;

using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.Engine;

namespace Morph.Engine.Types
{
    [Serializable]
    public sealed class ActionResult
    {
        internal Morph.FSContracts.Field[] fields;
        internal string[] warnings;
        internal Morph.CSContracts.Errors.Warning[] nestedWarnings;
        internal FSharpOption<ActionDisposal> disposal;

        public ActionResult(Morph.FSContracts.Field[] fields, string[] warnings, Morph.CSContracts.Errors.Warning[] nestedWarnings, FSharpOption<ActionDisposal> disposal)
        {
            this.fields = fields;
            this.warnings = warnings;
            this.nestedWarnings = nestedWarnings;
            this.disposal = disposal;
        }

        public Morph.FSContracts.Field[] Fields
        {
            get { return this.fields; }
        }

        public string[] Warnings
        {
            get { return this.warnings; }
        }

        public Morph.CSContracts.Errors.Warning[] NestedWarnings
        {
            get { return this.nestedWarnings; }
        }

        public FSharpOption<ActionDisposal> Disposal
        {
            get { return this.disposal; }
        }

        public override string ToString()
        {
            // The format string comes from the string table and is applied to this instance.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ActionResult, string>>(new PrintfFormat<FSharpFunc<ActionResult, string>, Unit, string, string, ActionResult>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// The nested warnings come first, followed by one new warning per plain string, each
        /// tagged with the given location and session id; for example, two nested warnings and
        /// three strings give five warnings in that order.
        /// </summary>
        public Morph.CSContracts.Errors.Warning[] CollectAllWarnings(Location location, String runSessionId)
        {
            Morph.CSContracts.Errors.Warning[] nestedWarnings = this.nestedWarnings;
            string[] warnings = this.warnings;
            // Only the plain list is checked here; a null nestedWarnings array makes the Concat
            // call below throw instead.
            if (warnings == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            int count = warnings.Length;
            Morph.CSContracts.Errors.Warning[] result = new Morph.CSContracts.Errors.Warning[count];
            Morph.CSContracts.Errors.Warning[] first = nestedWarnings;
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new Morph.CSContracts.Errors.Warning(warnings[i], location, runSessionId);
            }
            return first.Concat<Morph.CSContracts.Errors.Warning>(result).ToArray<Morph.CSContracts.Errors.Warning>();
        }
    }
}
