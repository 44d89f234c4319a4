using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Parsing
{
    /// <summary>
    /// One statement before a formula's result expression: LET name = expr (Assign), or ASSUME
    /// condition [OTHERWISE] FAIL message (Assume). Equality and hashing are structural.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Statement : IEquatable<Statement>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Assign = 0;
            public const int Assume = 1;
        }

        internal Statement() { }

        public abstract int Tag { get; }

        public bool IsAssign => Tag == Tags.Assign;

        public bool IsAssume => Tag == Tags.Assume;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Statement NewAssign(string variableName, AstNodeInfo assignExpr) => new Assign(variableName, assignExpr);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Statement NewAssume(AstNodeInfo expressionToValidate, AstNodeInfo errorMessageExpr) => new Assume(expressionToValidate, errorMessageExpr);

        [Serializable]
        public sealed class Assign : Statement
        {
            internal readonly string _variableName;
            internal readonly AstNodeInfo _assignExpr;

            internal Assign(string variableName, AstNodeInfo assignExpr)
            {
                _variableName = variableName;
                _assignExpr = assignExpr;
            }

            public override int Tag => Tags.Assign;

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string variableName => _variableName;

            [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
            public AstNodeInfo assignExpr => _assignExpr;
        }

        [Serializable]
        public sealed class Assume : Statement
        {
            internal readonly AstNodeInfo _expressionToValidate;
            internal readonly AstNodeInfo _errorMessageExpr;

            internal Assume(AstNodeInfo expressionToValidate, AstNodeInfo errorMessageExpr)
            {
                _expressionToValidate = expressionToValidate;
                _errorMessageExpr = errorMessageExpr;
            }

            public override int Tag => Tags.Assume;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public AstNodeInfo expressionToValidate => _expressionToValidate;

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            public AstNodeInfo errorMessageExpr => _errorMessageExpr;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            switch (this)
            {
                case Assign a:
                    num = -1640531527 + (a._assignExpr.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((a._variableName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                    return num;
                case Assume s:
                    num = 1;
                    num = -1640531527 + (s._errorMessageExpr.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (s._expressionToValidate.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                default:
                    return 0;
            }
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is not Statement other || other.Tag != Tag)
                return false;
            return this switch
            {
                Assign a => string.Equals(a._variableName, ((Assign)other)._variableName) && a._assignExpr.Equals(((Assign)other)._assignExpr, comp),
                Assume s => s._expressionToValidate.Equals(((Assume)other)._expressionToValidate, comp) && s._errorMessageExpr.Equals(((Assume)other)._errorMessageExpr, comp),
                _ => false
            };
        }

        public bool Equals(Statement obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public sealed override bool Equals(object obj) => obj is Statement s && Equals(s);
    }
}
