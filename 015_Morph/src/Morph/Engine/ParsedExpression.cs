/*
 * Bundles three F# lists into one immutable record: a list of Term values and two lists of
 * strings. The constructor stores the lists as given, and the read-only properties hand the same
 * references back. Nothing in the class changes them after construction.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Morph.Engine
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ParsedExpression
    {
        /// <summary>
        /// Backing field for Stack. It is internal so assembly code can read it directly, and the
        /// attribute hides it from debugger views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<Morph.DataServices.Syntax.Term> stack;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<string> referencedParameters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<string> referencedFields;

        public ParsedExpression(FSharpList<Morph.DataServices.Syntax.Term> stack, FSharpList<string> referencedParameters, FSharpList<string> referencedFields)
        {
            this.stack = stack;
            this.referencedParameters = referencedParameters;
            this.referencedFields = referencedFields;
        }

        /// <summary>
        /// The index in CompilationMapping fixes each property's position among the record fields,
        /// which F# reflection relies on: Stack 0, ReferencedParameters 1, ReferencedFields 2.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpList<Morph.DataServices.Syntax.Term> Stack
        {
            get
            {
                return this.stack;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpList<string> ReferencedParameters
        {
            get
            {
                return this.referencedParameters;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpList<string> ReferencedFields
        {
            get
            {
                return this.referencedFields;
            }
        }

        /// <summary>
        /// Builds an F# printf formatter from the format string returned by bq.bua, then applies it
        /// to this record to produce the text.
        /// </summary>
        public override string ToString()
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ParsedExpression, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<ParsedExpression, string>, Unit, string, string, ParsedExpression>(bq.bua(744098730))).Invoke(this);
        }
    }
}
