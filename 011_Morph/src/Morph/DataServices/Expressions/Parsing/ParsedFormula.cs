/*
 * Holds the result of parsing a formula: an F# list of Statement values plus the AstNodeInfo of
 * the result expression, both exposed through get-only properties. Equality and hashing are
 * structural over these two fields, and no ordering is defined. ToString renders the record
 * through F# printf, using a format string fetched by key from FormatStringSource.awh.
 */
namespace Morph.DataServices.Expressions.Parsing
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::System.Serializable]
    public sealed class ParsedFormula : global::System.IEquatable<ParsedFormula>, global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Backing field for Statements; both Equals overloads compare it before resultNode.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Collections.FSharpList<Statement> statementList;
        /// <summary>
        /// Backing field for ResultExpression; GetHashCode hashes it first, but Equals compares it
        /// second.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal AstNodeInfo resultNode;
        /// <summary>
        /// Stores both arguments as given; neither one is checked for null.
        /// </summary>
        public ParsedFormula(global::Microsoft.FSharp.Collections.FSharpList<Statement> statements, AstNodeInfo resultExpression)
        {
            this.statementList = statements;
            this.resultNode = resultExpression;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public global::Microsoft.FSharp.Collections.FSharpList<Statement> Statements
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.statementList;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public AstNodeInfo ResultExpression
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.resultNode;
            }
        }

        public override string ToString()
        {
            // Uses the same FormatStringSource.awh key as ParseError.ToString, with the format
            // typed over ParsedFormula.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ParsedFormula, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParsedFormula, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParsedFormula, string>, global::Microsoft.FSharp.Core.Unit, string, string, ParsedFormula>(global::FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }
            else
            {
                // Chains the two field hashes starting from 0. First h1 = -1640531527 +
                // hash(resultNode) + 0, then h2 = -1640531527 + hash(statementList) + (h1 << 6) +
                // (h1 >> 2). Because of the chaining, swapping which field carries which hash
                // changes the result.
                int num = 0;
                int num1 = num;
                num = -1640531527 + (this.resultNode.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
                num1 = num;
                num = -1640531527 + (this.statementList.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
                return num;
            }
        }

        /// <summary>
        /// Sealed; hashes through the structural overload using F#'s GenericEqualityComparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>Tests if this value is structurally equal to another value using comparison semantics.</summary>
        /// <param name="obj">The input object to be compared for equality using comparison semantics.</param>
        /// <param name="comp">An object that determines the semantics of structural equality using comparison semantics.</param>
        /// <returns>True if this value is structurally equal to the input using comparison semantics.</returns>
        public bool Equals(ParsedFormula obj, global::System.Collections.IEqualityComparer comp)
        {
            // Null equals only null; otherwise the statement lists are compared first, and
            // resultNode only when they match.
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    if (this.statementList.Equals(obj.statementList, comp))
                    {
                        return this.resultNode.Equals(obj.resultNode, comp);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// A null or non-ParsedFormula argument gives false instead of throwing.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            ParsedFormula obj2 = this;
            ParsedFormula obj1 = obj as ParsedFormula;
            return obj1 == null ? false : obj2.Equals(obj1, comp);
        }

        public bool Equals(ParsedFormula obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    // The list is compared with GenericEqualityERIntrinsic, while the result node
                    // is compared with its own Equals.
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpList<Statement>>(this.statementList, obj.statementList))
                    {
                        return this.resultNode.Equals(obj.resultNode);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Any argument that is not a ParsedFormula, including null, is unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ParsedFormula obj2 = obj as ParsedFormula;
            return obj2 == null ? false : this.Equals(obj2);
        }
    }
}
