/*
 * Holds the immutable description of a library function: its name, a constant flag, and an
 * integer-keyed map of FunctionSignature entries. Everything is set once in the constructor and
 * only read afterward through properties. ToString prints the whole value, including every map
 * entry, with F# structured formatting.
 */
using System;
using Morph.FSContracts;
using System.Linq.Expressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Morph.DataServices.Expressions.Library
{
    [Serializable]
    public sealed class FunctionMetadata
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string functionName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpMap<int, FunctionSignature> signatures;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool constant;

        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionMetadata))]
        public FunctionMetadata(string name, FSharpMap<int, FunctionSignature> signatures, bool isConstant)
        {
            this.functionName = name;
            this.signatures = signatures;
            this.constant = isConstant;
        }

        public string Name
        {
            get
            {
                return this.functionName;
            }
        }

        public FSharpMap<int, FunctionSignature> Signatures
        {
            get
            {
                return this.signatures;
            }
        }

        public bool IsConstant
        {
            get
            {
                return this.constant;
            }
        }

        /// <summary>
        /// Formats through the FunctionSignature entries too, so the output can be long for
        /// functions with many keys.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FunctionMetadata, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<FunctionMetadata, string>, Unit, string, string, FunctionMetadata>("%+A")).Invoke(this);
        }
    }
}
