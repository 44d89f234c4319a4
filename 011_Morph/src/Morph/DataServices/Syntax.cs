using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    /// <summary>
    /// The syntax of the engine's row expressions (Morph.Engine.ExpressionLexer and
    /// ExpressionParser): the tokens of a formula text, the terms of the postfix form the parser
    /// builds (operands and operators with precedence and associativity), the kinds of function an
    /// operator carries, and the tokenizer.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Syntax
    {
        [Serializable]
        public sealed class Associativity : IEquatable<Associativity>
        {
            private readonly int tag;
            private Associativity(int tag) { this.tag = tag; }
            public static Associativity Left { get; } = new Associativity(0);
            public static Associativity Right { get; } = new Associativity(1);
            public int Tag => tag;
            public bool IsLeft => tag == 0;
            public bool IsRight => tag == 1;
            public bool Equals(Associativity other) => other != null && other.tag == tag;
            public override bool Equals(object obj) => Equals(obj as Associativity);
            public override int GetHashCode() => tag;
            public override string ToString() => IsLeft ? "Left" : "Right";
        }

        /// <summary>A token of the formula text.</summary>
        [Serializable]
        public abstract class Token : IEquatable<Token>
        {
            private Token() { }
            public abstract int Tag { get; }
            protected abstract object Value { get; }

            public static Token NewSymbol(char item) => new Symbol(item);
            public static Token NewOperatorToken(string item) => new OperatorToken(item);
            public static Token NewFuncToken(string item) => new FuncToken(item);
            public static Token NewNumToken(decimal item) => new NumToken(item);
            public static Token NewTextToken(string item) => new TextToken(item);
            public static Token NewFieldToken(string item) => new FieldToken(item);
            public static Token NewParamToken(string item) => new ParamToken(item);

            public bool IsSymbol => Tag == 0;
            public bool IsOperatorToken => Tag == 1;
            public bool IsFuncToken => Tag == 2;
            public bool IsNumToken => Tag == 3;
            public bool IsTextToken => Tag == 4;
            public bool IsFieldToken => Tag == 5;
            public bool IsParamToken => Tag == 6;

            public bool Equals(Token other) => other != null && other.Tag == Tag && Equals(other.Value, Value);
            public override bool Equals(object obj) => Equals(obj as Token);
            public override int GetHashCode() => Tag * 31 + (Value?.GetHashCode() ?? 0);
            public override string ToString() => GetType().Name + " " + Value;

            /// <summary>One of ( ) and the argument separator ,.</summary>
            public sealed class Symbol : Token
            {
                internal Symbol(char item) { Item = item; }
                public char Item { get; }
                public override int Tag => 0;
                protected override object Value => Item;
            }

            public sealed class OperatorToken : Token
            {
                internal OperatorToken(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 1;
                protected override object Value => Item;
            }

            /// <summary>A name: a function when a ( follows it, else a named constant.</summary>
            public sealed class FuncToken : Token
            {
                internal FuncToken(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 2;
                protected override object Value => Item;
            }

            public sealed class NumToken : Token
            {
                internal NumToken(decimal item) { Item = item; }
                public decimal Item { get; }
                public override int Tag => 3;
                protected override object Value => Item;
            }

            public sealed class TextToken : Token
            {
                internal TextToken(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 4;
                protected override object Value => Item;
            }

            /// <summary>[Field]</summary>
            public sealed class FieldToken : Token
            {
                internal FieldToken(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 5;
                protected override object Value => Item;
            }

            /// <summary>{Parameter}</summary>
            public sealed class ParamToken : Token
            {
                internal ParamToken(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 6;
                protected override object Value => Item;
            }
        }

        /// <summary>
        /// The function an operator term applies. Unary, Binary and Ternary give back an error
        /// argument instead of calling the function; the Unpropagated forms take error cells as
        /// input; the Conditional forms pass on only an error of their first argument. The
        /// Curried forms take their first argument at bind time. ConstantNullary names a constant
        /// that binding looks up. The four special functions: model lookup (system), evaluate
        /// (eval), field lookup (columnExists) and action lookup (metadata).
        /// </summary>
        [Serializable]
        public abstract class Func
        {
            private Func() { }
            public abstract int Tag { get; }

            public static Func NewNullary(FSharpFunc<Unit, Cell> item) => new Nullary(item);
            public static Func NewConstantNullary(string item) => new ConstantNullary(item);
            public static Func NewUnary(FSharpFunc<Cell, Cell> item) => new Unary(item);
            public static Func NewUnpropagatedUnary(FSharpFunc<Cell, Cell> item) => new UnpropagatedUnary(item);
            public static Func NewBinary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) => new Binary(item);
            public static Func NewUnpropagatedBinary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) => new UnpropagatedBinary(item);
            public static Func NewConditionalBinary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) => new ConditionalBinary(item);
            public static Func NewTernary(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> item) => new Ternary(item);
            public static Func NewConditionalTernary(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> item) => new ConditionalTernary(item);
            public static Func NewCurriedBinary(Tuple<string, FSharpFunc<Cell, FSharpFunc<Cell, Cell>>> item) => new CurriedBinary(item);
            public static Func NewCurriedTernary(Tuple<string, FSharpFunc<Cell, FSharpFunc<Tuple<Cell, Cell>, Cell>>> item) => new CurriedTernary(item);

            public static Func SystemUnary { get; } = new Special(11);
            public static Func EvalUnary { get; } = new Special(12);
            public static Func ColumnExistsUnary { get; } = new Special(13);
            public static Func MetaDataUnary { get; } = new Special(14);

            public bool IsNullary => Tag == 0;
            public bool IsConstantNullary => Tag == 1;
            public bool IsUnary => Tag == 2;
            public bool IsUnpropagatedUnary => Tag == 3;
            public bool IsBinary => Tag == 4;
            public bool IsUnpropagatedBinary => Tag == 5;
            public bool IsConditionalBinary => Tag == 6;
            public bool IsTernary => Tag == 7;
            public bool IsConditionalTernary => Tag == 8;
            public bool IsCurriedBinary => Tag == 9;
            public bool IsCurriedTernary => Tag == 10;
            public bool IsModelLookup => Tag == 11;
            public bool IsEvaluate => Tag == 12;
            public bool IsFieldLookup => Tag == 13;
            public bool IsActionLookup => Tag == 14;

            private sealed class Special : Func
            {
                private readonly int tag;
                internal Special(int tag) { this.tag = tag; }
                public override int Tag => tag;
            }

            public sealed class Nullary : Func
            {
                internal Nullary(FSharpFunc<Unit, Cell> item) { Item = item; }
                public FSharpFunc<Unit, Cell> Item { get; }
                public override int Tag => 0;
            }

            public sealed class ConstantNullary : Func
            {
                internal ConstantNullary(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 1;
            }

            public sealed class Unary : Func
            {
                internal Unary(FSharpFunc<Cell, Cell> item) { Item = item; }
                public FSharpFunc<Cell, Cell> Item { get; }
                public override int Tag => 2;
            }

            public sealed class UnpropagatedUnary : Func
            {
                internal UnpropagatedUnary(FSharpFunc<Cell, Cell> item) { Item = item; }
                public FSharpFunc<Cell, Cell> Item { get; }
                public override int Tag => 3;
            }

            public sealed class Binary : Func
            {
                internal Binary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) { Item = item; }
                public FSharpFunc<Tuple<Cell, Cell>, Cell> Item { get; }
                public override int Tag => 4;
            }

            public sealed class UnpropagatedBinary : Func
            {
                internal UnpropagatedBinary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) { Item = item; }
                public FSharpFunc<Tuple<Cell, Cell>, Cell> Item { get; }
                public override int Tag => 5;
            }

            public sealed class ConditionalBinary : Func
            {
                internal ConditionalBinary(FSharpFunc<Tuple<Cell, Cell>, Cell> item) { Item = item; }
                public FSharpFunc<Tuple<Cell, Cell>, Cell> Item { get; }
                public override int Tag => 6;
            }

            public sealed class Ternary : Func
            {
                internal Ternary(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> item) { Item = item; }
                public FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> Item { get; }
                public override int Tag => 7;
            }

            public sealed class ConditionalTernary : Func
            {
                internal ConditionalTernary(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> item) { Item = item; }
                public FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> Item { get; }
                public override int Tag => 8;
            }

            /// <summary>The function's name, and the function taking its first argument.</summary>
            public sealed class CurriedBinary : Func
            {
                internal CurriedBinary(Tuple<string, FSharpFunc<Cell, FSharpFunc<Cell, Cell>>> item) { Item = item; }
                public Tuple<string, FSharpFunc<Cell, FSharpFunc<Cell, Cell>>> Item { get; }
                public override int Tag => 9;
            }

            public sealed class CurriedTernary : Func
            {
                internal CurriedTernary(Tuple<string, FSharpFunc<Cell, FSharpFunc<Tuple<Cell, Cell>, Cell>>> item) { Item = item; }
                public Tuple<string, FSharpFunc<Cell, FSharpFunc<Tuple<Cell, Cell>, Cell>>> Item { get; }
                public override int Tag => 10;
            }
        }

        /// <summary>A term of the parsed (postfix) expression.</summary>
        [Serializable]
        public abstract class Term
        {
            private Term() { }
            public abstract int Tag { get; }

            public static Term NewOperator(Func item1, int item2, Associativity item3) => new Operator(item1, item2, item3);
            public static Term LParen { get; } = new LParenCase();
            public static Term NewArgument(Cell item) => new Argument(item);
            public static Term NewRefField(string item) => new RefField(item);
            public static Term NewRefParam(string item) => new RefParam(item);
            public static Term NewRefFieldNo(int item) => new RefFieldNo(item);

            public bool IsOperator => Tag == 0;
            public bool IsLParen => Tag == 1;
            public bool IsArgument => Tag == 2;
            public bool IsRefField => Tag == 3;
            public bool IsRefParam => Tag == 4;
            public bool IsRefFieldNo => Tag == 5;

            /// <summary>The function, its precedence and associativity.</summary>
            public sealed class Operator : Term
            {
                internal Operator(Func item1, int item2, Associativity item3) { Item1 = item1; Item2 = item2; Item3 = item3; }
                public Func Item1 { get; }
                public int Item2 { get; }
                public Associativity Item3 { get; }
                public override int Tag => 0;
            }

            private sealed class LParenCase : Term
            {
                public override int Tag => 1;
            }

            public sealed class Argument : Term
            {
                internal Argument(Cell item) { Item = item; }
                public Cell Item { get; }
                public override int Tag => 2;
            }

            public sealed class RefField : Term
            {
                internal RefField(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 3;
            }

            public sealed class RefParam : Term
            {
                internal RefParam(string item) { Item = item; }
                public string Item { get; }
                public override int Tag => 4;
            }

            /// <summary>A field by its index in the dataset, as binding resolves a RefField.</summary>
            public sealed class RefFieldNo : Term
            {
                internal RefFieldNo(int item) { Item = item; }
                public int Item { get; }
                public override int Tag => 5;
            }
        }

        /// <summary>
        /// The text of a cell as the text functions take it: a blank cell gives an empty text,
        /// any other cell its Content.
        /// </summary>
        public static string TextOfCell(Cell cell) =>
            Cell.Empty.Equals(cell) ? string.Empty : cell.Content;

        private static readonly string[] OperatorSymbols = { "<=", ">=", "<>", "!=", "==", "&&", "||", "+", "-", "*", "/", "%", "^", "&", "=", "<", ">", "!" };

        /// <summary>
        /// Splits a formula into tokens: numbers, texts in ' or " (a doubled quote stands for one),
        /// [fields], {parameters}, names, operator symbols and the symbols ( ) ,. Whitespace
        /// separates tokens. An unclosed text, field or parameter, or an unknown character,
        /// throws.
        /// </summary>
        public static FSharpList<Token> tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(' || c == ')' || c == ',') { tokens.Add(Token.NewSymbol(c)); i++; continue; }
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    tokens.Add(Token.NewNumToken(decimal.Parse(text.Substring(start, i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture)));
                    continue;
                }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw new Exception("Unclosed text at position " + (text.Length + 1));
                        if (text[i] == c)
                        {
                            if (i + 1 < text.Length && text[i + 1] == c) { sb.Append(c); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(Token.NewTextToken(sb.ToString()));
                    continue;
                }
                if (c == '[' || c == '{')
                {
                    char closing = c == '[' ? ']' : '}';
                    int end = text.IndexOf(closing, i + 1);
                    if (end < 0) throw new Exception("Missing " + closing + " at position " + (text.Length + 1));
                    var name = text.Substring(i + 1, end - i - 1);
                    tokens.Add(c == '[' ? Token.NewFieldToken(name) : Token.NewParamToken(name));
                    i = end + 1;
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                    var name = text.Substring(start, i - start);
                    var lower = name.ToLowerInvariant();
                    tokens.Add(lower == "and" || lower == "or" || lower == "not" ? Token.NewOperatorToken(lower) : Token.NewFuncToken(name));
                    continue;
                }
                var symbol = Array.Find(OperatorSymbols, s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0);
                if (symbol == null) throw new Exception("Unexpected character " + c + " at position " + (i + 1));
                tokens.Add(Token.NewOperatorToken(symbol));
                i += symbol.Length;
            }
            return ListModule.OfSeq(tokens);
        }
    }
}
