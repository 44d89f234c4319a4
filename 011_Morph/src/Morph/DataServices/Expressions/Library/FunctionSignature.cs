/*
 * Pairs an argument count with two F# functions for the same operation. One builds a LINQ
 * expression tree from argument expressions; the other computes a Cell directly from argument
 * cells. Both take arrays, and this class does not check array lengths against the stored count.
 * All three values are fixed at construction and only read through properties.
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
    /// <summary>
    /// This is an information about exact function metadata signature in its special mode
    /// with number of arguments passed.
    /// </summary>
    [Serializable]
    public sealed class FunctionSignature
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int argumentCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpFunc<Expression[], Expression> compileFunc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpFunc<Cell[], Cell> evaluateFunc;
        
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionSignature))]
        public FunctionSignature(int argsNumber, FSharpFunc<Expression[], Expression> compile, FSharpFunc<Cell[], Cell> evaluate)
        {
            this.argumentCount = argsNumber;
            this.compileFunc = compile;
            this.evaluateFunc = evaluate;
        }

        public int ArgsNumber
        {
            get
            {
                return this.argumentCount;
            }
        }

        public FSharpFunc<Expression[], Expression> Compile
        {
            get
            {
                return this.compileFunc;
            }
        }

        public FSharpFunc<Cell[], Cell> Evaluate
        {
            get
            {
                return this.evaluateFunc;
            }
        }

        /// <summary>
        /// Prints the count and both function values with F# "%+A" formatting; the functions
        /// themselves show only as opaque values, not as their logic.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FunctionSignature, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<FunctionSignature, string>, Unit, string, string, FunctionSignature>("%+A")).Invoke(this);
        }
    }
}
