using System;
using Microsoft.FSharp.Collections;
using Morph.DataServices.Expressions.Library;
using Token = Morph.DataServices.Expressions.Lexing.Token;

namespace Morph.DataServices.Expressions {
    /// <summary>
    /// The operator tokens of each binary precedence level of the parser, a higher number binding
    /// more tightly: 15 concatenation, 12 multiplicative, 10 additive, 8 relational, 7 equality,
    /// 5 AND, 4 OR. The maps, and their order, are those of FormulaParsers.
    /// </summary>
    public static partial class OperatorTable {
        private static FSharpMap<Token, Operator> MapOf(Token[] keys, Operator[] values) =>
            MapModule.OfArray(ArrayModule.Zip(keys, values));

        private static readonly FSharpMap<Token, Operator> Precedence15 =
            MapOf(new[] { Token.AMP }, new[] { Operator.Concat });

        private static readonly FSharpMap<Token, Operator> Precedence12 =
            MapOf(new[] { Token.DIV, Token.MUL }, new[] { Operator.Div, Operator.Mul });

        private static readonly FSharpMap<Token, Operator> Precedence10 =
            MapOf(new[] { Token.PLUS, Token.MINUS }, new[] { Operator.Add, Operator.Subtract });

        private static readonly FSharpMap<Token, Operator> Precedence8 =
            MapOf(new[] { Token.GT, Token.GTE, Token.LT, Token.LTE }, new[] { Operator.Greater, Operator.GreaterEqual, Operator.Less, Operator.LessEqual });

        private static readonly FSharpMap<Token, Operator> Precedence7 =
            MapOf(new[] { Token.EQ, Token.NEQ }, new[] { Operator.Equal, Operator.NotEqual });

        private static readonly FSharpMap<Token, Operator> Precedence5 =
            MapOf(new[] { Token.AND }, new[] { Operator.And });

        private static readonly FSharpMap<Token, Operator> Precedence4 =
            MapOf(new[] { Token.OR }, new[] { Operator.Or });

        public static FSharpMap<Token, Operator> binOperatorPrecedence15 => Precedence15;
        public static FSharpMap<Token, Operator> binOperatorPrecedence12 => Precedence12;
        public static FSharpMap<Token, Operator> binOperatorPrecedence10 => Precedence10;
        public static FSharpMap<Token, Operator> binOperatorPrecedence8 => Precedence8;
        public static FSharpMap<Token, Operator> binOperatorPrecedence7 => Precedence7;
        public static FSharpMap<Token, Operator> binOperatorPrecedence5 => Precedence5;
        public static FSharpMap<Token, Operator> binOperatorPrecedence4 => Precedence4;
    }
}
