/*
 * Parses formula text into an AST: a recursive-descent parser built on F# result, option and list
 * types. Every rule takes a ParserContext and returns either a ParseError carrying a
 * FormulaLocation, or the context to continue from together with the node or statement it built.
 * Expressions are parsed through a chain of binary-operator levels that bottoms out in factor, and
 * each level's operands come from the level below it. A formula is either whitespace only, '='
 * followed by an expression, or LET/ASSUME statements followed by a final expression. Rules that
 * return an option give None when their leading keyword is absent, so callers can try another rule
 * from the same context.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Lexing;
using Morph.FSContracts;
using helper = Morph.FSContracts.Helper;
using lib = Morph.DataServices.Expressions.Library;

namespace Morph.DataServices.Expressions.Parsing
{
    public static partial class Parser
    {
        /// <summary>
        /// Adapts a C# lambda to FSharpFunc through FromConverter. The F# APIs used here
        /// (helper.result.Bind, ParserRule.Or/Map and the rule-valued properties) take FSharpFunc
        /// rather than Func.
        /// </summary>
        private static FSharpFunc<T, TResult> Fn<T, TResult>(Func<T, TResult> func) =>
            FSharpFunc<T, TResult>.FromConverter(input => func(input));

        /// <summary>
        /// Reads the next token and turns end of input into an error, for rules that need a token
        /// to be present. Lexer errors from nextToken are passed through unchanged.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, TokenInfo>, ParseError> nextNotEOFToken(ParserContext context)
        {
            FSharpResult<FSharpOption<Tuple<ParserContext, TokenInfo>>, ParseError> nextResult = nextToken(context);
            if (nextResult.IsError)
            {
                return FSharpResult<Tuple<ParserContext, TokenInfo>, ParseError>.NewError(nextResult.ErrorValue);
            }
            FSharpOption<Tuple<ParserContext, TokenInfo>> optionToken = nextResult.ResultValue;
            // A null FSharpOption is F#'s None, so this branch means nextToken reached the end of
            // the input.
            if (optionToken == null)
            {
                // The error points at the last character of the input. For example, an input of
                // length 10 gives location (9, 9), and an empty input gives (-1, -1).
                var endLocation = context.Lexer.Input.Length - 1;
                var errorInfo = new FormulaErrorInfo<ParserError>(ParserError.UnexpectedEOF, new FormulaLocation(endLocation, endLocation));
                return FSharpResult<Tuple<ParserContext, TokenInfo>, ParseError>.NewError(ParseError.NewPar(errorInfo));
            }
            else
            {
                return FSharpResult<Tuple<ParserContext, TokenInfo>, ParseError>.NewOk(optionToken.Value);
            }
        }

        /// <summary>
        /// Consumes one token and succeeds only if it matches tokenType, returning the context
        /// after that token. On a mismatch the error records the expected type, the actual token
        /// and that token's own location.
        /// </summary>
        public static FSharpResult<ParserContext, ParseError> expectOne(TokenType tokenType, ParserContext context) => 
            helper.result.Bind(nextNotEOFToken(context), Fn((Tuple<ParserContext, TokenInfo> t) =>
            {
                var (con, tokenInfo) = t;
                if (TokenModule.isOfType(tokenType, tokenInfo.Token))
                {
                    return FSharpResult<ParserContext, ParseError>.NewOk(con);
                }
                else
                {
                    ParserError err = ParserError.NewUnexpectedTokenType(tokenType, tokenInfo.Token);
                    return FSharpResult<ParserContext, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                }
            }));

        public static FSharpResult<ParserContext, ParseError> expectOneExactToken(Token token, ParserContext context) =>
            helper.result.Bind(nextNotEOFToken(context), Fn((Tuple<ParserContext, TokenInfo> t) =>
            {
                var (con, tokenInfo) = t;
                // Wraps the exact token as a TokenType so the same isOfType check as in expectOne
                // can be used. Only that specific token matches, not every token of its kind.
                var tokenType = TokenType.NewExactToken(token);
                if (TokenModule.isOfType(tokenType, tokenInfo.Token))
                {
                    return FSharpResult<ParserContext, ParseError>.NewOk(con);
                }
                else
                {
                    ParserError err = ParserError.NewUnexpectedTokenType(tokenType, tokenInfo.Token);
                    return FSharpResult<ParserContext, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                }
            }));

        /// <summary>
        /// Requires at least one matching token and then skips any further ones. expectZeroOrMore
        /// returns a plain context, so it cannot fail, and its result is rewrapped as Ok.
        /// </summary>
        public static FSharpResult<ParserContext, ParseError> expectOneOrMore(TokenType tokenType, ParserContext context) =>
            helper.result.Bind(expectOne(tokenType, context), Fn((ParserContext con) => FSharpResult<ParserContext, ParseError>.NewOk(expectZeroOrMore(tokenType, con))));

        /// <summary>
        /// These properties expose the OperatorTable maps from token to operator for each
        /// precedence level. The binOperatorN rules below nest them so that level 15 binds tightest
        /// and level 4 binds loosest.
        /// </summary>
        public static FSharpMap<Token, lib.Operator> binOperator15Operators => OperatorTable.binOperatorPrecedence15;

        public static FSharpMap<Token, lib.Operator> binOperator12Operators => OperatorTable.binOperatorPrecedence12;

        public static FSharpMap<Token, lib.Operator> binOperator10Operators => OperatorTable.binOperatorPrecedence10;

        public static FSharpMap<Token, lib.Operator> binOperator8Operators => OperatorTable.binOperatorPrecedence8;

        public static FSharpMap<Token, lib.Operator> binOperator7Operators => OperatorTable.binOperatorPrecedence7;

        public static FSharpMap<Token, lib.Operator> binOperator5Operators => OperatorTable.binOperatorPrecedence5;

        public static FSharpMap<Token, lib.Operator> binOperator4Operators => OperatorTable.binOperatorPrecedence4;

        //
        // Expression rules
        //

        // functions

        public static FSharpResult<Tuple<ParserContext, AstNodeInfo[]>, ParseError> collectMoreArgs(ParserContext context, FSharpList<AstNodeInfo> args)
        {
            // collectMoreArgs is called after at least one argument has been read. args holds the
            // arguments read so far, newest first. A closing ')' ends the list; anything else must
            // be a comma followed by another expression, and then the method recurses.
            FSharpOption<ParserContext> foundRParenContext = tryExpectToken(Token.RParen, context);
            if (foundRParenContext != null)
            {
                // Arguments are consed onto the front of the list, so the list is reversed here.
                // For f(a, b, c) the list grows as [a], [b; a], [c; b; a], and the result becomes
                // the array [a, b, c].
                return FSharpResult<Tuple<ParserContext, AstNodeInfo[]>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo[]>(foundRParenContext.Value, ListModule.ToArray(ListModule.Reverse(args))));
            }
            // A comma is the only accepted separator between arguments. No separator skipping is
            // needed around it because factor skips separators both before and after each operand.
            return helper.result.Bind(expectOneExactToken(Token.Comma, context), Fn((ParserContext afterCommaContext) =>
                helper.result.Bind(expr.Invoke(afterCommaContext), Fn((Tuple<ParserContext, AstNodeInfo> t) =>
                    collectMoreArgs(t.Item1, FSharpList<AstNodeInfo>.Cons(t.Item2, args))))));
        }

        /// <summary>
        /// Parses a parenthesised, comma-separated argument list that starts at '(' and ends after
        /// the matching ')'. The result is the context after ')' and the arguments in source order.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo[]>, ParseError> collectArguments(ParserContext context) => 
            helper.result.Bind(expectOneExactToken(Token.LParen, context), Fn((ParserContext afterLParenContext) =>
            {
                // Separators are skipped before checking for ')' so that "( )" is read as an empty
                // argument list.
                ParserContext argumentsContext = expectZeroOrMore(TokenType.Separator, afterLParenContext);
                FSharpOption<ParserContext> afterRParenContext = tryExpectToken(Token.RParen, argumentsContext);
                if (afterRParenContext != null)
                {
                    // An empty call such as f() gives an empty array. Whether zero arguments is
                    // allowed is decided later by the caller's arity check.
                    return FSharpResult<Tuple<ParserContext, AstNodeInfo[]>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo[]>(afterRParenContext.Value, Array.Empty<AstNodeInfo>()));
                }
                return helper.result.Bind(expr.Invoke(argumentsContext), Fn((Tuple<ParserContext, AstNodeInfo> firstArgument) =>
                    collectMoreArgs(firstArgument.Item1, FSharpList<AstNodeInfo>.Cons(firstArgument.Item2, FSharpList<AstNodeInfo>.Empty))));
            }));

        /// <summary>
        /// Parses one operand. It skips leading separators, requires a token, and dispatches on
        /// that token's kind. On success it also skips trailing separators, so the operator levels
        /// above always see the next meaningful token first.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> factor(ParserContext context) =>
            helper.result.Bind(nextNotEOFToken(expectZeroOrMore(TokenType.Separator, context)), Fn((Tuple<ParserContext, TokenInfo> t) =>
            {
                var (con, tokenInfo) = t;
                // pc is a short alias for the result builder used in the nested binds below.
                helper.ResultBuilder pc = helper.result;
                FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> acc;
                Token token = tokenInfo.Token;
                // A parenthesised sub-expression restarts at the lowest-precedence rule (expr) and
                // must be closed by ')'. The node is returned unwrapped, so no grouping node
                // appears in the AST.
                if (token.IsLParen)
                {
                    acc = pc.Bind(expr.Invoke(con), Fn((Tuple<ParserContext, AstNodeInfo> innerResult) =>
                    {
                        var (innerContext, innerNodeInfo) = innerResult;
                        return pc.Bind(expectOneExactToken(Token.RParen, innerContext), Fn((ParserContext afterRParenContext) =>
                            FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(afterRParenContext, innerNodeInfo))));
                    }));
                }
                else if (token.IsNumber)
                {
                    var numberToken = token as Token.Number;
                    var value = numberToken._value;
                    // Number literals become argument nodes holding a numeric Cell.
                    AstNode ast = AstNode.NewArgument(Cell.NewNumber(value));
                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                    acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                }
                else if (token.IsDate)
                {
                    var dateToken = token as Token.Date;
                    DateTime date = dateToken._date;
                    // Date literals are stored as numbers: the OLE Automation date value converted
                    // to decimal. The time of day becomes the fraction, so a time of noon adds
                    // 0.5.
                    AstNode ast = AstNode.NewArgument(Cell.NewNumber(Convert.ToDecimal(date.ToOADate())));
                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                    acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                }
                else if (token.IsText)
                {
                    var textToken = token as Token.Text;
                    String content = textToken._content;
                    // Text literals become argument nodes holding a text Cell with the token's
                    // content.
                    AstNode ast = AstNode.NewArgument(Cell.NewText(content));
                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                    acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                }
                else if (token.IsVariable)
                {
                    var variableToken = token as Token.Variable;
                    String variableName = variableToken._variableName;
                    // A variable may only be referenced if it is in the context's
                    // DeclaredVariables, which assign extends after each LET. Otherwise an
                    // UnknownVariable error is raised at the token.
                    if (context.DeclaredVariables.Contains(variableName))
                    {
                        AstNode ast = AstNode.NewVariable(variableName);
                        AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                        acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                    }
                    else
                    {
                        var err = ParserError.NewUnknownVariable(variableName);
                        acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                    }                    
                }
                else if (token.IsField)
                {
                    // Field tokens become RefField nodes by name, with no check against
                    // declarations.
                    var fieldToken = token as Token.Field;
                    String variableName = fieldToken._fieldName;
                    AstNode ast = AstNode.NewRefField(variableName);
                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                    acc =
                        FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                }
                else if (token.IsParameter)
                {
                    // Parameter tokens become RefParam nodes by name, also without a declaration
                    // check.
                    var parameterToken = token as Token.Parameter;
                    String parameterName = parameterToken._parameterName;
                    AstNode ast = AstNode.NewRefParam(parameterName);
                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, tokenInfo.Location);
                    acc =
                        FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(con, nodeInfo));
                }
                else if (token.IsMINUS)
                {
                    // Unary minus takes another factor as its operand, so it binds tighter than
                    // every binary level and can be repeated, as in "--x". The operand is parsed
                    // recursively through factor.
                    acc = pc.Bind(factor(con), Fn((Tuple<ParserContext, AstNodeInfo> operandResult) =>
                    {
                        var (newContext, exprNodeInfo) = operandResult;
                        // The node spans from the minus sign to the end of its operand. It is
                        // built as a one-argument Minus operation call.
                        FormulaLocation newFormulaLocation = new FormulaLocation(tokenInfo.Location.StartPosition, exprNodeInfo.FormulaLocation.EndPosition);
                        lib.OperatorMetadata operation = OperatorTable.getOperation(lib.Operator.Minus);
                        OperationCallInfo operationCallInfo = OperationCallInfoModule.fromOperator(operation);
                        AstNode ast = AstNode.NewRegularOperationCall(operationCallInfo, new AstNodeInfo[] { exprNodeInfo });
                        AstNodeInfo newNodeInfo = new AstNodeInfo(ast, newFormulaLocation);
                        return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(newContext, newNodeInfo));
                    }));
                }
                else if (token.IsIF)
                {
                    // IF requires a separator right after the keyword, then a condition
                    // expression, then THEN, then another separator and the then-branch
                    // expression.
                    acc = pc.Bind(expectOne(TokenType.Separator, con), Fn((ParserContext afterIfContext) =>
                        pc.Bind(expr.Invoke(afterIfContext), Fn((Tuple<ParserContext, AstNodeInfo> ifResult) =>
                        {
                            var (afterConditionContext, ifExpr) = ifResult;
                            // assertCurrent(Separator) is applied to the context after the
                            // condition, so a separator has to stand between the condition and
                            // THEN before THEN is consumed.
                            return pc.Bind(assertCurrent(TokenType.Separator, afterConditionContext), Fn((ParserContext beforeThenContext) =>
                                pc.Bind(expectOneExactToken(Token.THEN, beforeThenContext), Fn((ParserContext afterThenContext) =>
                                    pc.Bind(expectOne(TokenType.Separator, afterThenContext), Fn((ParserContext thenBranchContext) =>
                                        pc.Bind(expr.Invoke(thenBranchContext), Fn((Tuple<ParserContext, AstNodeInfo> thenResult) =>
                                        {
                                            var (afterThenBranchContext, thenExpr) = thenResult;
                                            // ELSE is optional. Without it the IF node is
                                            // complete, and the context stays right after the
                                            // then-branch.
                                            FSharpOption<ParserContext> afterElseContext = tryExpectToken(Token.ELSE, afterThenBranchContext);
                                            if (afterElseContext == null)
                                            {
                                                // A missing else-branch is filled with a Nothing
                                                // argument that has an empty location. The If
                                                // operation therefore always receives three
                                                // arguments, and the node's span ends at the
                                                // then-branch.
                                                AstNodeInfo emptyElseExpr = new AstNodeInfo(AstNode.NewArgument(Cell.Nothing), FormulaLocationModule.empty);
                                                OperationCallInfo ifCallInfo = OperationCallInfoModule.fromOperator(OperatorTable.getOperation(lib.Operator.If));
                                                AstNode ifAst = AstNode.NewRegularOperationCall(ifCallInfo, new AstNodeInfo[] { ifExpr, thenExpr, emptyElseExpr });
                                                FormulaLocation ifLocation = new FormulaLocation(tokenInfo.Location.StartPosition, thenExpr.FormulaLocation.EndPosition);
                                                return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(afterThenBranchContext, new AstNodeInfo(ifAst, ifLocation)));
                                            }
                                            // The context from assertCurrent is used only as a
                                            // check. Parsing of the else-branch continues from the
                                            // context after ELSE, which must be followed by a
                                            // separator and an expression.
                                            return pc.Bind(assertCurrent(TokenType.Separator, afterThenBranchContext), Fn((ParserContext beforeElseContext) =>
                                                pc.Bind(expectOne(TokenType.Separator, afterElseContext.Value), Fn((ParserContext elseBranchContext) =>
                                                    pc.Bind(expr.Invoke(elseBranchContext), Fn((Tuple<ParserContext, AstNodeInfo> elseResult) =>
                                                    {
                                                        var (afterElseBranchContext, elseExpr) = elseResult;
                                                        OperationCallInfo ifElseCallInfo = OperationCallInfoModule.fromOperator(OperatorTable.getOperation(lib.Operator.If));
                                                        AstNode ifElseAst = AstNode.NewRegularOperationCall(ifElseCallInfo, new AstNodeInfo[] { ifExpr, thenExpr, elseExpr });
                                                        FormulaLocation ifElseLocation = new FormulaLocation(tokenInfo.Location.StartPosition, elseExpr.FormulaLocation.EndPosition);
                                                        return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(afterElseBranchContext, new AstNodeInfo(ifElseAst, ifElseLocation)));
                                                    }))))));
                                        }))))))));
                        }))));
                }
                else if (token.IsFunction)
                {
                    var functionToken = token as Token.Function;
                    String name = functionToken._functionName;
                    // Function names are resolved when the formula is parsed. An unknown name
                    // fails here, with the error located at the function token.
                    FSharpOption<lib.FunctionInfo> optFInfo = FunctionTable.lookup(name);
                    FSharpResult<Tuple<ParserContext, AstNode>, ParseError> nextResult;
                    if (optFInfo == null)
                    {
                        nextResult = FSharpResult<Tuple<ParserContext, AstNode>, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(ParserError.NewUnknownFunction(name), tokenInfo.Location)));
                    }
                    else if (optFInfo.Value is lib.FunctionInfo.Special)
                    {
                        // Special functions take exactly one parenthesised expression and produce
                        // a SpecialOperationCall instead of a regular call.
                        lib.FunctionInfo.Special sfn = optFInfo.Value as lib.FunctionInfo.Special;
                        lib.SpecialFunction fn = sfn.item;
                        nextResult = pc.Bind(expectOneExactToken(Token.LParen, con), Fn((ParserContext afterLParenContext) =>
                            pc.Bind(expr.Invoke(afterLParenContext), Fn((Tuple<ParserContext, AstNodeInfo> argResult) =>
                                pc.Bind(expectOneExactToken(Token.RParen, argResult.Item1), Fn((ParserContext afterRParenContext) =>
                                {
                                    var ast = AstNode.NewSpecialOperationCall(fn, argResult.Item2);
                                    return FSharpResult<Tuple<ParserContext, AstNode>, ParseError>.NewOk(new Tuple<ParserContext, AstNode>(afterRParenContext, ast));
                                }))))));
                    }
                    else
                    {
                        // Regular functions read a full argument list. Then fromFunctionWithArgs
                        // checks the argument count against the function's metadata, and that
                        // check may fail.
                        lib.FunctionInfo.Regular rfn = optFInfo.Value as lib.FunctionInfo.Regular;
                        lib.FunctionMetadata operation = rfn.item;
                        nextResult = pc.Bind(collectArguments(con), Fn((Tuple<ParserContext, AstNodeInfo[]> collArgs) =>
                        {
                            var (newContext, args) = collArgs;
                            var opResult = OperationCallInfoModule.fromFunctionWithArgs(args.Length, operation);
                            // An argument-count failure is reported as a ParseError spanning from
                            // the function name up to the lexer position after ')'.
                            FSharpResult<OperationCallInfo, ParseError> opResultOrError = opResult.IsOk
                               ? FSharpResult<OperationCallInfo, ParseError>.NewOk(opResult.ResultValue)
                               : FSharpResult<OperationCallInfo, ParseError>.NewError(
                                    ParseError.NewPar(new FormulaErrorInfo<ParserError>(opResult.ErrorValue, new FormulaLocation(tokenInfo.Location.StartPosition, newContext.Lexer.Position))));
                            return pc.Bind(opResultOrError, Fn((OperationCallInfo opCallInfo) =>
                            {
                                AstNode ast = AstNode.NewRegularOperationCall(opCallInfo, args);
                                return FSharpResult<Tuple<ParserContext, AstNode>, ParseError>.NewOk(new Tuple<ParserContext, AstNode>(newContext, ast));
                            }));
                        }));
                    }

                    if (nextResult.IsOk)
                    {
                        var (innerCon, ast) = nextResult.ResultValue;
                        // Both kinds of function call get a location from the name's start to the
                        // lexer position after parsing. That position reflects how far the lexer
                        // has read, including the closing ')'.
                        var location = new FormulaLocation(tokenInfo.Location.StartPosition, innerCon.Lexer.Position);
                        acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(innerCon, new AstNodeInfo(ast, location)));
                    }
                    else { acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewError(nextResult.ErrorValue); } // e.g. an unknown function, error
                }
                else
                {
                    // Any other token, such as an operator or keyword where an operand is needed,
                    // becomes an ExpectedOperand error at that token.
                    ParserError err = ParserError.NewExpectedOperand(token);
                    acc = FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewError(
                        ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                }

                return pc.Bind(acc, Fn((Tuple<ParserContext, AstNodeInfo> accResult) =>
                {
                    var (expressionContext, node) = accResult;
                    // Trailing separators are consumed after every successful operand. The
                    // separator checks in IF, the binary levels and ASSUME depend on this.
                    ParserContext pcon = expectZeroOrMore(TokenType.Separator, expressionContext);
                    return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(pcon, node));
                }));
            }));

        /// <summary>
        /// Repeatedly extends firstOperand with "operator operand" pairs while the next token is in
        /// operators, building a left-associative tree. The token is only peeked: when it is not an
        /// operator at this level, the original context is returned so that an outer level can
        /// consume it.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> addOptionalBinaryOperation(bool hasMandatorySeparator, AstNodeInfo firstOperand,
            FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> operandRule, FSharpMap<Token, lib.Operator> operators,
            ParserContext context)
        {
            return helper.result.Bind(nextToken(context), Fn((FSharpOption<Tuple<ParserContext, TokenInfo>> t) =>
            {
                if (t is null)
                {
                    // At end of input the operand is returned as it is.
                    return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(context, firstOperand));
                }
                else
                {
                    var (c1, tokenInfo) = t.Value;
                    var maybeOp = MapModule.TryFind(tokenInfo.Token, operators);
                    if (maybeOp == null)
                    {
                        // This returns context rather than c1, so a token that is not an operator
                        // at this level is left unconsumed.
                        return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(context, firstOperand));
                    }
                    else
                    {
                        lib.Operator binaryOperatorKind = maybeOp.Value;
                        // When hasMandatorySeparator is set, exactly one separator token has to
                        // follow the operator before the right operand.
                        FSharpResult<ParserContext, ParseError> afterSeparator = hasMandatorySeparator
                            ? expectOne(TokenType.Separator, c1)
                            : FSharpResult<ParserContext, ParseError>.NewOk(c1);
                        return helper.result.Bind(afterSeparator, Fn((ParserContext con2) =>
                        {
                            return helper.result.Bind(operandRule.Invoke(con2), Fn((Tuple<ParserContext, AstNodeInfo> t2) =>
                            {
                                var (c2, operand) = t2;
                                {
                                    lib.OperatorMetadata binaryOperator = OperatorTable.getOperation(binaryOperatorKind);
                                    OperationCallInfo operationCallInfo = OperationCallInfoModule.fromOperator(binaryOperator);
                                    AstNode ast = AstNode.NewRegularOperationCall(operationCallInfo, new AstNodeInfo[] { firstOperand, operand });
                                    // The new node spans from the left operand's start to the
                                    // right operand's end. For "a - b - c", (a - b) is built first
                                    // and then becomes firstOperand for "- c", which gives ((a -
                                    // b) - c).
                                    FormulaLocation newFormulaLocation = new FormulaLocation(firstOperand.FormulaLocation.StartPosition, operand.FormulaLocation.EndPosition);
                                    AstNodeInfo nodeInfo = new AstNodeInfo(ast, newFormulaLocation);
                                    var nextFirstOperand = nodeInfo;
                                    var context1 = c2;
                                    // Recursion continues with the combined node as the new left
                                    // operand until no operator of this level follows.
                                    return addOptionalBinaryOperation(hasMandatorySeparator, nextFirstOperand, operandRule,
                                        operators, context1);        
                                }
                            }));
                        }));
                    }
                }
            }));
        }

        /// <summary>
        /// Parses one precedence level: one operand from operandRule, followed by any number of
        /// this level's operators, each with a further operand.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> binOperator(bool hasMandatorySeparator, 
                FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> operandRule, FSharpMap<Token, lib.Operator> operators, ParserContext context) => 
            helper.result.Bind(operandRule.Invoke(context), Fn((Tuple<ParserContext, AstNodeInfo> firstOperand) => addOptionalBinaryOperation(hasMandatorySeparator, firstOperand.Item2, operandRule, operators, firstOperand.Item1)));

        /// <summary>
        /// Tightest binary level. Its operands are factors, so unary minus and parentheses bind
        /// tighter than any binary operator.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator15 { get; } =
            Fn((ParserContext parserContext) => binOperator(false, Fn((ParserContext factorContext) => factor(factorContext)), Parser.binOperator15Operators, parserContext));

        /// <summary>
        /// Each of the following levels uses the level above as its operand rule. The references to
        /// Parser.binOperatorN are read inside the lambda when the rule runs, so the order in which
        /// these properties are initialised does not matter for them.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator12 { get; } =
            Fn((ParserContext parserContext) => binOperator(false, Parser.binOperator15, Parser.binOperator12Operators, parserContext));

        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator10 { get; } =
            Fn((ParserContext parserContext) => binOperator(false, Parser.binOperator12, Parser.binOperator10Operators, parserContext));

        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator8 { get; } =
            Fn((ParserContext parserContext) => binOperator(false, Parser.binOperator10, Parser.binOperator8Operators, parserContext));

        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator7 { get; } =
            Fn((ParserContext parserContext) => binOperator(false, Parser.binOperator8, Parser.binOperator7Operators, parserContext));

        /// <summary>
        /// Parses an optional NOT prefix. It returns None when NOT is not present after optional
        /// separators, without consuming anything, so the caller can fall back to another rule.
        /// Once NOT is found, at least one separator and a unaryOperator6 operand are required, and
        /// their failures are returned inside Some.
        /// </summary>
        public static FSharpOption<FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> notRule(ParserContext context)
        {
            ParserContext optSepContext = expectZeroOrMore(TokenType.Separator, context);
            var optionalNot = expectOneExactToken(Token.NOT, optSepContext);
            if (optionalNot.IsError)
                return null;

            return FSharpOption<FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>>.Some(
                helper.result.Bind(expectOneOrMore(TokenType.Separator, optionalNot.ResultValue), Fn((ParserContext afterNotContext) =>
                {
                    return helper.result.Bind(unaryOperator6(afterNotContext), Fn((Tuple<ParserContext, AstNodeInfo> t) =>
                    {
                        var (newContext, expressionNodeInfo) = t;
                        // The start is one past the lexer position reached after skipping the
                        // separators before NOT. The end is the lexer position after the operand,
                        // which includes the separators that operand already skipped.
                        FormulaLocation newFormulaLocation = new FormulaLocation(optSepContext.Lexer.Position + 1, newContext.Lexer.Position);
                        lib.OperatorMetadata operation = OperatorTable.getOperation(lib.Operator.Not);
                        OperationCallInfo operationCallInfo = OperationCallInfoModule.fromOperator(operation);
                        AstNode ast = AstNode.NewRegularOperationCall(operationCallInfo, new AstNodeInfo[] { expressionNodeInfo });
                        var newNodeInfo = new AstNodeInfo(ast, newFormulaLocation);
                        return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(
                            new Tuple<ParserContext, AstNodeInfo>(newContext, newNodeInfo));
                    }));
                })));
        }

        /// <summary>
        /// The loosest levels require a separator after the operator (hasMandatorySeparator =
        /// true). Level 5 takes its operands from unaryOperator6.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator5 { get; } =
            Fn((ParserContext parserContext) => binOperator(true, Fn((ParserContext operandContext) => unaryOperator6(operandContext)), Parser.binOperator5Operators, parserContext));

        /// <summary>
        /// Level 4 takes its operands from level 5, and it is the entry point used as expr.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> binOperator4 { get; } =
            Fn((ParserContext parserContext) => binOperator(true, Parser.binOperator5, Parser.binOperator4Operators, parserContext));

        /// <summary>
        /// expr is set once from binOperator4's value when the class is initialised. C# runs static
        /// initialisers in textual order within a file, so this line must stay after binOperator4,
        /// or expr would capture null.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>> expr { get; } = Parser.binOperator4;

        /// <summary>
        /// Parses "LET name = expr". It returns None when LET is not present, and any later failure
        /// is returned inside Some. On success the variable is added to the declared set for the
        /// rest of the parse.
        /// </summary>
        public static FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>> assign(ParserContext context)
        {
            ParserContext optSepContext = expectZeroOrMore(TokenType.Separator, context);
            var optionalLet = expectOneExactToken(Token.LET, optSepContext);
            if (optionalLet.IsError)
                return null;

            // Only Whitespace tokens are accepted after LET, not every Separator, and at least one
            // is required.
            return FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>>.Some(
                helper.result.Bind(expectOneOrMore(TokenType.NewExactToken(Token.Whitespace), optionalLet.ResultValue), Fn((ParserContext afterLetContext) =>
                    helper.result.Bind(nextNotEOFToken(afterLetContext), Fn((Tuple<ParserContext, TokenInfo> t) =>
                    {
                        var (c, tokenInfo) = t;
                        var token = tokenInfo.Token;
                        // The token after the whitespace must be a variable name. Any other token
                        // becomes an ExpectedVarToken error at that token.
                        if (token.IsVariable)
                        {
                            var variableToken = token as Token.Variable;
                            var variableName = variableToken._variableName;
                            // Declaring a name a second time is rejected and reported at the
                            // repeated name's token.
                            if (c.DeclaredVariables.Contains(variableName))
                            {
                                var err = ParserError.NewDuplicateVariableDeclaration(variableName);
                                return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                            }
                            else
                            {
                                // At least one whitespace token must come before '='. No
                                // whitespace check is made after '=', because factor skips
                                // separators before the expression.
                                return helper.result.Bind(expectOneOrMore(TokenType.NewExactToken(Token.Whitespace), c), Fn((ParserContext comAfterRequiredWhitespaceAsvarAssign) =>
                                {
                                    var variableNameVarAssign = variableName;
                                    return helper.result.Bind(expectOneExactToken(Token.EQ, comAfterRequiredWhitespaceAsvarAssign), Fn((ParserContext comAfterRequiredEQasvarAssign) =>
                                    {
                                        return helper.result.Bind(expr.Invoke(comAfterRequiredEQasvarAssign), Fn((Tuple<ParserContext, AstNodeInfo> exprResult) =>
                                        {
                                            ParserContext ctxAfterExprAsvarAssign = exprResult.Item1;
                                            AstNodeInfo nodeAsvarAssign = exprResult.Item2;
                                            
                                            // The name is added to DeclaredVariables only after
                                            // its expression has been parsed. The expression
                                            // therefore cannot refer to its own variable, and
                                            // later statements and the final expression can.
                                            ParserContext newCtxAfterVarAssign = new ParserContext(FSharpList<string>.Cons(variableNameVarAssign, ctxAfterExprAsvarAssign.DeclaredVariables), ctxAfterExprAsvarAssign.Lexer);
                                            Statement varAssignStatement = Statement.NewAssign(variableNameVarAssign, nodeAsvarAssign);
                                            return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewOk(new Tuple<ParserContext, Statement>(newCtxAfterVarAssign, varAssignStatement));
                                        }));
                                    }));
                                }));
                            }
                        }
                        else
                        {
                            var err = ParserError.NewExpectedVarToken(token);
                            return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewError(ParseError.NewPar(new FormulaErrorInfo<ParserError>(err, tokenInfo.Location)));
                        }
                    })))));
        }

        /// <summary>
        /// Parses "ASSUME expr" with an optional failure clause. The clause is either "FAIL expr"
        /// or "OTHERWISE FAIL expr", and without one a default text message is used. The method
        /// returns None when ASSUME is not present.
        /// </summary>
        public static FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>> assume(ParserContext context)
        {
            ParserContext optSepContext = expectZeroOrMore(TokenType.Separator, context);
            var optionalAssume = expectOneExactToken(Token.ASSUME, optSepContext);
            if (optionalAssume.IsError)
                return null;

            return FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>>.Some(
                helper.result.Bind(expectOne(TokenType.Separator, optionalAssume.ResultValue), Fn((ParserContext afterSepContext) =>
                {
                    return helper.result.Bind(expr.Invoke(afterSepContext), Fn((Tuple<ParserContext, AstNodeInfo> t) =>
                    {
                        var (newContext, resultVarAssumeExprNode) = t;
                        // The default message is built from a format string taking one int: one
                        // past the start of the token that is current before ASSUME is read.
                        int position = optSepContext.Lexer.CurrentToken.Location.StartPosition + 1;
                        string defaultMessage = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                            new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>(FormatStringSource.GetString(-1288364571))).Invoke(position);
                        AstNodeInfo defaultOtherwiseNode = new AstNodeInfo(AstNode.NewArgument(Cell.NewText(defaultMessage)), FormulaLocationModule.empty);

                        // When the condition is not followed by a separator, no failure clause is
                        // possible, so the default message is used.
                        if (assertCurrent(TokenType.Separator, newContext).IsError)
                        {
                            return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewOk(new Tuple<ParserContext, Statement>(newContext, Statement.NewAssume(resultVarAssumeExprNode, defaultOtherwiseNode)));
                        }

                        var optOTHERWISE = tryExpectToken(Token.OTHERWISE, newContext);
                        if (optOTHERWISE is null)
                        {
                            var optFAIL = tryExpectToken(Token.FAIL, newContext);
                            if (optFAIL is null)
                            {
                                // When neither OTHERWISE nor FAIL follows, the default message is
                                // used and the context stays right after the condition.
                                return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewOk(new Tuple<ParserContext, Statement>(newContext, Statement.NewAssume(resultVarAssumeExprNode, defaultOtherwiseNode)));
                            }
                            else
                            {
                                var contextAfterFAIL = optFAIL.Value;
                                // After FAIL, exactly one separator is required, and the
                                // expression after it becomes the statement's failure value.
                                return helper.result.Bind(expectOne(TokenType.Separator, contextAfterFAIL), Fn((ParserContext contextAfterRequiredSep) =>
                                {
                                    return helper.result.Bind(expr.Invoke(contextAfterRequiredSep), Fn((Tuple<ParserContext, AstNodeInfo> failExprResult) => 
                                    {
                                        AstNodeInfo validExpr = failExprResult.Item2;
                                        var statement = Statement.NewAssume(resultVarAssumeExprNode, validExpr);
                                        return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewOk(new Tuple<ParserContext, Statement>(failExprResult.Item1, statement));
                                    }));
                                }));
                            }
                        }
                        else
                        {
                            var contextAfterOTHERWISE = optOTHERWISE.Value;
                            // After OTHERWISE, one or more separators, the FAIL keyword and one
                            // separator must follow before the failure expression.
                            return helper.result.Bind(expectOneOrMore(TokenType.Separator, contextAfterOTHERWISE), Fn((ParserContext contextAfterAndSep2) =>
                                helper.result.Bind(expectOneExactToken(Token.FAIL, contextAfterAndSep2), Fn((ParserContext contextAfterFAIL) =>
                                    helper.result.Bind(expectOne(TokenType.Separator, contextAfterFAIL), Fn((ParserContext contextAfterFAILSep) =>
                                    {
                                        return helper.result.Bind(expr.Invoke(contextAfterFAILSep), Fn((Tuple<ParserContext, AstNodeInfo> exprTupleAfterOTHERWISE) =>
                                        {
                                            AstNodeInfo exprNodeAfterOTHERWISE = exprTupleAfterOTHERWISE.Item2;
                                            var statement = Statement.NewAssume(resultVarAssumeExprNode, exprNodeAfterOTHERWISE);
                                            return FSharpResult<Tuple<ParserContext, Statement>, ParseError>.NewOk(new Tuple<ParserContext, Statement>(exprTupleAfterOTHERWISE.Item1, statement));
                                        }));
                                    }))))));
                        }
                    }));
                })));
        }

        /// <summary>
        /// Reads statements in a loop until statement returns None. The loop keeps the call stack
        /// flat no matter how many statements there are. The first error stops the parse and is
        /// returned.
        /// </summary>
        internal static FSharpResult<Tuple<ParserContext, FSharpList<Statement>>, ParseError> ParseStatements(FSharpList<Statement> statements, ParserContext context)
        {
            while (true) {
                FSharpOption<FSharpResult<Tuple<ParserContext, Statement>, ParseError>> optionalStatement = statement(context);
                if (optionalStatement != null)
                {
                    FSharpResult<Tuple<ParserContext, Statement>, ParseError> optionalStatement2 = optionalStatement.Value;
                    if (optionalStatement2.IsError)
                    {
                        return FSharpResult<Tuple<ParserContext, FSharpList<Statement>>, ParseError>.NewError(optionalStatement2.ErrorValue);
                    }
                    else
                    {
                        Statement createdStatement = optionalStatement2.ResultValue.Item2;
                        ParserContext newContext = optionalStatement2.ResultValue.Item1;
                        // New statements are consumed onto the front of the list, which is O(1).
                        // The list is reversed once at the end so the result is in source order.
                        var newStatements = FSharpList<Statement>.Cons(createdStatement, statements);
                        context = newContext;
                        statements = newStatements;
                        continue;
                    }
                }
                else
                {
                    // With no statements this returns an empty list and the context it was given.
                    var createdStatements = ListModule.Reverse(statements);
                    return FSharpResult<Tuple<ParserContext, FSharpList<Statement>>, ParseError>.NewOk(new Tuple<ParserContext, FSharpList<Statement>>(context, createdStatements));
                }
            }
        }

        /// <summary>
        /// Starts statement parsing with an empty list.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, FSharpList<Statement>>, ParseError> statementList(ParserContext context) => ParseStatements(FSharpList<Statement>.Empty, context);

        /// <summary>
        /// Matches input made only of separators up to end of input. It produces a Nothing argument
        /// with an empty location, so blank input has a value rather than an error.
        /// </summary>
        public static FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError> whitespaceEmpty(ParserContext context) => helper.result.Bind(expectEOF(expectZeroOrMore(TokenType.Separator, context)), Fn((ParserContext parserContextWhitespaceEmptyCont) =>
        {
            AstNode emptyNode = AstNode.NewArgument(Cell.Nothing);
            AstNodeInfo resultEmptyNode = new AstNodeInfo(emptyNode, FormulaLocationModule.empty);
                    
            return FSharpResult<Tuple<ParserContext, AstNodeInfo>, ParseError>.NewOk(new Tuple<ParserContext, AstNodeInfo>(parserContextWhitespaceEmptyCont, resultEmptyNode));
        }));

        /// <summary>
        /// The top-level formula rule. The first alternative is a whitespace-only input with no
        /// statements. The second is itself an alternative between '=' followed by an expression,
        /// and a statement list followed by an expression.
        /// </summary>
        public static FSharpFunc<ParserContext, FSharpResult<Tuple<ParserContext, ParsedFormula>, ParseError>> formula { get; } =
            Fn((ParserContext formulaContext) => ParserRule.Or(
                rule1: Fn((ParserContext emptyContext) => ParserRule.Map(
                    Fn((AstNodeInfo e) => new ParsedFormula(FSharpList<Statement>.Empty, e)),
                    Fn((ParserContext whitespaceContext) => whitespaceEmpty(whitespaceContext)),
                    emptyContext)),
                rule2: Fn((ParserContext alternativeContext) => ParserRule.Or(
                    rule1: Fn((ParserContext equalsContext) =>
                        helper.result.Bind(expectOneExactToken(Token.EQ, expectZeroOrMore(TokenType.Separator, equalsContext)), Fn((ParserContext afterEqContext) =>
                            helper.result.Bind(expr.Invoke(afterEqContext), Fn((Tuple<ParserContext, AstNodeInfo> t) =>
                            {
                                var emptyStatements = new ParsedFormula(FSharpList<Statement>.Empty, t.Item2);
                                return FSharpResult<Tuple<ParserContext, ParsedFormula>, ParseError>.NewOk(new Tuple<ParserContext, ParsedFormula>(t.Item1, emptyStatements));
                            }))))),
                    rule2: Fn((ParserContext statementsContext) =>
                        helper.result.Bind(statementList(statementsContext), Fn((Tuple<ParserContext, FSharpList<Statement>> t) =>
                        {
                            // The final expression after the statements is required. The
                            // statements' declarations are in t.Item1, so that expression can
                            // refer to the declared variables.
                            FSharpList<Statement> statements = t.Item2;
                            return helper.result.Bind(expr.Invoke(t.Item1), Fn((Tuple<ParserContext, AstNodeInfo> exprResult) =>
                            {
                                AstNodeInfo expression = exprResult.Item2;
                                var newParsedFormula = new ParsedFormula(statements, expression);
                                return FSharpResult<Tuple<ParserContext, ParsedFormula>, ParseError>.NewOk(new Tuple<ParserContext, ParsedFormula>(exprResult.Item1, newParsedFormula));
                            }));
                        }))),
                    context: alternativeContext)),
                context: formulaContext));

        /// <summary>
        /// Parses a whole formula and then requires end of input, so trailing tokens are an error.
        /// Only the ParsedFormula is returned, and the final context is dropped.
        /// </summary>
        public static FSharpResult<ParsedFormula, ParseError> parseFormula(ParserContext context) =>
            helper.result.Bind(formula.Invoke(context), Fn((Tuple<ParserContext, ParsedFormula> parsedFormulaAndContext) => helper.result.Bind(expectEOF(parsedFormulaAndContext.Item1), 
                Fn((ParserContext finalContext) => FSharpResult<ParsedFormula, ParseError>.NewOk(parsedFormulaAndContext.Item2)))));

        /// <summary>
        /// Parses a single expression, with no statements and no leading '=', and accepts blank
        /// input as a Nothing node. End of input is required afterwards.
        /// </summary>
        public static FSharpResult<AstNodeInfo, ParseError> parseExpression(ParserContext context) =>
            helper.result.Bind(
                ParserRule.Or<AstNodeInfo>(Parser.expr, Fn((ParserContext context0) => Parser.whitespaceEmpty(context0)), context),
                Fn((Tuple<ParserContext, AstNodeInfo> tup) => helper.result.Bind(expectEOF(tup.Item1),
                    Fn((ParserContext finalContext) => FSharpResult<AstNodeInfo, ParseError>.NewOk(tup.Item2)))));
    }
}
