/*
 * Builds the shared pieces of the formula parser once, when the type initializes. One group of
 * fields maps lexer tokens to library operators, one small map per operator family. Each map is an
 * immutable F# map made by zipping a key array with a value array. A second group holds parser
 * functions taken from Parser singletons or composed from them. Each parser takes a ParserContext
 * and returns a result: on success, the advanced context plus a parsed node; on failure, a
 * ParseError. All fields are hidden from debugger variable windows.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Token = Morph.DataServices.Expressions.Lexing.Token;
using Operator = Morph.DataServices.Expressions.Library.Operator;
using Parser = Morph.DataServices.Expressions.Parsing.Parser;
internal static class FormulaParsers {
  /// <summary>
  /// The cast delegate is invoked at once, so the map is built a single time during type
  /// initialization. Its temporary arrays stay local to the delegate. The maps that follow repeat
  /// this shape.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> ConcatOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[1]{Token.AMP}
    ;
    Operator[] values= new Operator[1]{Operator.Concat}
    ;
    // ArrayModule.Zip pairs keys and values by index and throws if the two arrays differ in
    // length. Any token added to a keys array therefore needs its operator at the same position in
    // the values array.
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  /// <summary>
  /// For example, index 0 pairs DIV with Div and index 1 pairs MUL with Mul.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> MultiplicativeOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[2]{Token.DIV, Token.MUL}
    ;
    Operator[] values= new Operator[2]{Operator.Div, Operator.Mul}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    // MapModule.OfArray keeps the last binding when a key repeats, so a duplicated token would
    // silently take the later operator.
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> AdditiveOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[2]{Token.PLUS, Token.MINUS}
    ;
    Operator[] values= new Operator[2]{Operator.Add, Operator.Subtract}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  /// <summary>
  /// The four relational tokens line up by position: GT with Greater, GTE with GreaterEqual, LT
  /// with Less, and LTE with LessEqual.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> RelationalOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[4]{Token.GT, Token.GTE, Token.LT, Token.LTE}
    ;
    Operator[] values= new Operator[4]{Operator.Greater, Operator.GreaterEqual, Operator.Less, Operator.LessEqual}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> EqualityOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[2]{Token.EQ, Token.NEQ}
    ;
    Operator[] values= new Operator[2]{Operator.Equal, Operator.NotEqual}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> AndOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[1]{Token.AND}
    ;
    Operator[] values= new Operator[1]{Operator.And}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpMap<Token,Operator> OrOperatorMap =
    ((Func<FSharpMap<Token,Operator>>)(delegate () {
    Token[] keys= new Token[1]{Token.OR}
    ;
    Operator[] values= new Operator[1]{Operator.Or}
    ;
    Tuple<Token,Operator>[] array= ArrayModule.Zip<Token,Operator>(keys,values);
    return MapModule.OfArray<Token,Operator>(array);
  }
  )).Invoke();
  /// <summary>
  /// These parsers share one function type, from ParserContext to a result holding the advanced
  /// context and an AstNodeInfo, or a ParseError. This field wraps the FactorRule singleton in a
  /// Level15OperandChainRule instance, which is built here rather than shared.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseOperand = new Parser.Level15OperandChainRule(Parser.FactorRule.Instance);
  /// <summary>
  /// The field names do not match the rule types they hold. This one holds the
  /// Level15BinaryOperatorRule singleton, and the next three hold the Level10, Level8 and Level7
  /// binary operator rule singletons.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseLiteral = Parser.Level15BinaryOperatorRule.Instance;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseIdentifier = Parser.Level10BinaryOperatorRule.Instance;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseFunctionCall = Parser.Level8BinaryOperatorRule.Instance;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseReference = Parser.Level7BinaryOperatorRule.Instance;
  /// <summary>
  /// Wraps the UnaryOperator6Rule singleton in a new SeparatedLevel5OperatorRule. ParseUnary below
  /// holds the SeparatedLevel4OperatorRule singleton.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseParenthesized = new Parser.SeparatedLevel5OperatorRule(Parser.UnaryOperator6Rule.Instance);
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseUnary = Parser.SeparatedLevel4OperatorRule.Instance;
  /// <summary>
  /// Refers to Parser.binOperator4 directly instead of a rule type's Instance.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.AstNodeInfo>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseBinaryLevelFour = Parser.binOperator4;
  /// <summary>
  /// Unlike the fields above, this parser yields a ParsedFormula instead of an AstNodeInfo. It
  /// nests rule objects: an OrFormulaRule pairs the statement-list rule with an
  /// OrFormulaAlternateRule. That alternate rule pairs the equals-prefix rule with a
  /// MapFormulaRule, which applies the empty-statements mapper over the whitespace-empty rule.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserContext,FSharpResult<Tuple<Morph.DataServices.Expressions.Parsing.ParserContext,Morph.DataServices.Expressions.Parsing.ParsedFormula>,Morph.DataServices.Expressions.Parsing.ParseError>> ParseFormula =
    new Parser.OrFormulaRule(
      Parser.StatementListFormulaRule.Instance,
      new Parser.OrFormulaAlternateRule(
        Parser.FormulaEqualsPrefixRule.Instance,
        new Parser.MapFormulaRule(Parser.EmptyStatementsFormulaMapper.Instance, Parser.WhitespaceEmptyRule.Instance)));
  /// <summary>
  /// Has no initializer, so it starts at zero.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int InitOrderStamp;
}
