/*
 * Turns formula text into a function that computes a cell for a dataset row. Syntax.tokenize
 * yields tokens, and a shunting-yard pass (parseTokens driving the match helpers and shift) turns
 * them into a term list stored in reversed postfix order. bindExpression then replaces parameter
 * references with their current values, folds constant subexpressions, inlines the terms of
 * formulas named by Evaluate operators, and contracts curried operators. Dataset binding also
 * turns field names into column indices. toCodePath then walks the postfix terms with a stack to
 * build a curried (dataset, row) function. Each stage builds a new ParsedExpression whose two
 * string lists record the referenced parameters and fields alongside the terms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using static Morph.DataServices.Syntax;
using ParserState = System.Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Syntax.Token>, Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Syntax.Term>, Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Syntax.Term>>;
using RowFunc = Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Dataset, Microsoft.FSharp.Core.FSharpFunc<int, Morph.FSContracts.Cell>>;

namespace Morph.Engine
{
    /// <summary>
    /// Static functions only; the single static field is a read-only predicate, so calls share no
    /// mutable state.
    /// </summary>
    public static class ExpressionParser
    {
        /// <summary>
        /// Predicate for TryFindIndex on the operator stack. Because the head is the top, the index
        /// found points at the nearest unclosed left parenthesis and also equals the number of
        /// operators stacked above it.
        /// </summary>
        private static readonly FSharpFunc<Term, bool> isLeftParen = FSharpFunc<Term, bool>.FromConverter(term => term.IsLParen);

        /// <summary>
        /// Shunting-yard push. Here stack is the output list and tail is the operator stack.
        /// Operators on top of tail move to the output while they outrank the incoming term, and
        /// then term goes on top of tail. Returns the new output and the new operator stack.
        /// </summary>
        internal static Tuple<FSharpList<Term>, FSharpList<Term>> shift(Term term, int precedence, Associativity assoc, FSharpList<Term> stack, FSharpList<Term> tail)
        {
            // A left parenthesis is not an Operator term, so popping halts there and cannot cross
            // a group boundary.
            while (!tail.IsEmpty && tail.Head.IsOperator)
            {
                Term.Operator @operator = (Term.Operator)tail.Head;
                bool flag;
                // An equal-precedence stacked operator is popped only when the incoming operator
                // is left-associative. With a op b op c and a left-associative op, the first op is
                // emitted first, giving (a op b) op c. For any other associativity an equal
                // precedence stays stacked, so the later operator binds first.
                if (assoc.Equals(Associativity.Left) && precedence == @operator.Item2)
                {
                    flag = true;
                }
                else
                {
                    // Otherwise only a strictly higher stacked precedence is popped. For example,
                    // incoming precedence 10 pops a stacked 20, but a stacked 5 ends the loop.
                    flag = precedence < @operator.Item2;
                }
                if (!flag)
                {
                    break;
                }
                stack = FSharpList<Term>.Cons(tail.Head, stack);
                tail = tail.Tail;
            }
            // The incoming term is pushed only after all outranking operators have left the stack.
            return new Tuple<FSharpList<Term>, FSharpList<Term>>(stack, FSharpList<Term>.Cons(term, tail));
        }

        /// <summary>
        /// Handles a ',' token by moving every operator above the nearest left parenthesis to the
        /// output. The parenthesis itself stays stacked, so the group remains open for the next
        /// argument. Returns null when the next token is not a comma, and throws when no left
        /// parenthesis is stacked.
        /// </summary>
        internal static FSharpOption<ParserState> matchSeparator(FSharpList<Token> remaining, FSharpList<Term> output, FSharpList<Term> operators)
        {
            if (remaining.IsEmpty || !remaining.Head.IsSymbol || ((Token.Symbol)remaining.Head).Item != ',')
            {
                return null;
            }
            FSharpOption<int> index = ListModule.TryFindIndex(isLeftParen, operators);
            if (index == null)
            {
                throw new Exception(ErrorStrings.UnbalancedParentheses());
            }
            int count = index.Value;
            // Take yields the popped operators top first. Reversing them and prepending to output
            // puts the last one popped at the head, the same order as emitting them one by one.
            // For example, with stack [*, +, LParen] count is 2, the taken list is [*, +], and the
            // output head becomes +, emitted after *.
            FSharpList<Term> first = ListModule.Append(ListModule.Reverse(SeqModule.ToList(SeqModule.Take(count, operators))), output);
            FSharpList<Term> rest = SeqModule.ToList(SeqModule.Skip(count, operators));
            return FSharpOption<ParserState>.Some(new ParserState(remaining.Tail, first, rest));
        }

        /// <summary>
        /// Runs an operator term through shift with its own precedence (Item2) and associativity
        /// (Item3), leaving the token list as given. A non-operator term is reported as a bad
        /// internal state.
        /// </summary>
        internal static ParserState bind(Term op, FSharpList<Token> remaining, FSharpList<Term> output, FSharpList<Term> operators)
        {
            if (!op.IsOperator)
            {
                throw new Exception(ErrorStrings.BadInternalState());
            }
            Term.Operator @operator = (Term.Operator)op;
            Tuple<FSharpList<Term>, FSharpList<Term>> shifted = shift(op, @operator.Item2, @operator.Item3, output, operators);
            return new ParserState(remaining, shifted.Item1, shifted.Item2);
        }

        /// <summary>
        /// Matches an operator token, or a function token directly followed by '('. A function
        /// token without a following '(' is rejected here, and since no other matcher accepts it,
        /// the parse ends in failure.
        /// </summary>
        internal static FSharpOption<ParserState> matchOperator(FSharpList<Token> remaining, FSharpList<Term> output, FSharpList<Term> operators)
        {
            if (remaining.IsEmpty)
            {
                return null;
            }
            Token head = remaining.Head;
            if (head.IsOperatorToken)
            {
                Token.OperatorToken operatorToken = (Token.OperatorToken)head;
                return FSharpOption<ParserState>.Some(bind(ExpressionLexer.newOperatorTerm(operatorToken.Item), remaining.Tail, output, operators));
            }
            if (head.IsFuncToken && !remaining.Tail.IsEmpty)
            {
                FSharpList<Token> tail = remaining.Tail;
                if (tail.Head.IsSymbol && ((Token.Symbol)tail.Head).Item == '(')
                {
                    Token.FuncToken funcToken = (Token.FuncToken)head;
                    // The function becomes a left-associative operator of precedence 20 pushed
                    // straight onto the operator stack. After its closing ')' it stays stacked
                    // until shift pops it or input ends, so it is emitted after its arguments.
                    Term function = Term.NewOperator(ExpressionLexer.newFunctionOrArgumentTerm(funcToken.Item), 20, Associativity.Left);
                    // The original '(' token is consumed and a fresh '(' symbol is put back in
                    // front of the rest. The next round then pushes a left parenthesis through
                    // matchParenthesis, so the call's arguments are grouped like any parenthesised
                    // expression.
                    return FSharpOption<ParserState>.Some(new ParserState(FSharpList<Token>.Cons(Token.NewSymbol('('), tail.Tail), output, FSharpList<Term>.Cons(function, operators)));
                }
            }
            return null;
        }

        /// <summary>
        /// A '(' pushes a left-parenthesis marker. A ')' moves every operator above the nearest
        /// marker to the output, in the same order as matchSeparator, then discards the marker.
        /// With no marker stacked it throws an unbalanced-parentheses error. Other tokens are not
        /// matched.
        /// </summary>
        internal static FSharpOption<ParserState> matchParenthesis(FSharpList<Token> remaining, FSharpList<Term> output, FSharpList<Term> operators)
        {
            if (remaining.IsEmpty || !remaining.Head.IsSymbol)
            {
                return null;
            }
            char symbol = ((Token.Symbol)remaining.Head).Item;
            if (symbol == '(')
            {
                return FSharpOption<ParserState>.Some(new ParserState(remaining.Tail, output, FSharpList<Term>.Cons(Term.LParen, operators)));
            }
            if (symbol == ')')
            {
                FSharpOption<int> index = ListModule.TryFindIndex(isLeftParen, operators);
                if (index == null)
                {
                    throw new Exception(ErrorStrings.UnbalancedParentheses());
                }
                int count = index.Value;
                FSharpList<Term> first = ListModule.Append(ListModule.Reverse(SeqModule.ToList(SeqModule.Take(count, operators))), output);
                // count + 1 also skips the matched left parenthesis, closing the group, whereas
                // matchSeparator leaves it in place.
                FSharpList<Term> rest = SeqModule.ToList(SeqModule.Skip(count + 1, operators));
                return FSharpOption<ParserState>.Some(new ParserState(remaining.Tail, first, rest));
            }
            return null;
        }

        /// <summary>
        /// Numbers and text become constant Argument terms. Field and parameter tokens become
        /// by-name references, resolved later by replaceRefFieldsWithIndices and
        /// replaceRefParamsWithCells. The operand goes straight to the output and the operator
        /// stack is left untouched.
        /// </summary>
        internal static FSharpOption<ParserState> matchOperand(FSharpList<Token> remaining, FSharpList<Term> output, FSharpList<Term> operators)
        {
            if (remaining.IsEmpty)
            {
                return null;
            }
            Token head = remaining.Head;
            Term operand;
            if (head.IsNumToken)
            {
                operand = Term.NewArgument(Cell.NewNumber(((Token.NumToken)head).Item));
            }
            else if (head.IsTextToken)
            {
                operand = Term.NewArgument(Cell.NewText(((Token.TextToken)head).Item));
            }
            else if (head.IsFieldToken)
            {
                operand = Term.NewRefField(((Token.FieldToken)head).Item);
            }
            else if (head.IsParamToken)
            {
                operand = Term.NewRefParam(((Token.ParamToken)head).Item);
            }
            else
            {
                return null;
            }
            return FSharpOption<ParserState>.Some(new ParserState(remaining.Tail, FSharpList<Term>.Cons(operand, output), operators));
        }

        /// <summary>
        /// Continues parsing from a matcher's new state, or yields null when that matcher did not
        /// match.
        /// </summary>
        private static FSharpOption<FSharpList<Term>> continueWith(FSharpOption<ParserState> next)
        {
            return next == null ? null : parseTokens(next.Value);
        }

        /// <summary>
        /// Recursive shunting-yard driver that consumes one token per level. In the state, Item1
        /// holds unread tokens, Item2 the output with the most recently emitted term at its head,
        /// and Item3 the operator stack with its top at the head. Returns the finished terms in
        /// reversed postfix order, or null when tokens remain that no matcher accepts.
        /// </summary>
        internal static FSharpOption<FSharpList<Term>> parseTokens(ParserState state)
        {
            if (state.Item1.IsEmpty && state.Item2.IsEmpty && state.Item3.IsEmpty)
            {
                // Nothing is unread and nothing is pending, as for an empty token list or one
                // holding only a matched pair of parentheses. The expression is then a single
                // empty cell.
                return FSharpOption<FSharpList<Term>>.Some(FSharpList<Term>.Cons(Term.NewArgument(Cell.Nothing), FSharpList<Term>.Empty));
            }
            // Matchers are tried in this fixed order. Each token kind is accepted by at most one
            // of them, so if the rest of the parse fails after a match, the remaining matchers
            // also return null and the failure propagates.
            FSharpOption<FSharpList<Term>> result = continueWith(matchOperand(state.Item1, state.Item2, state.Item3));
            if (result != null)
            {
                return result;
            }
            result = continueWith(matchParenthesis(state.Item1, state.Item2, state.Item3));
            if (result != null)
            {
                return result;
            }
            result = continueWith(matchOperator(state.Item1, state.Item2, state.Item3));
            if (result != null)
            {
                return result;
            }
            result = continueWith(matchSeparator(state.Item1, state.Item2, state.Item3));
            if (result != null)
            {
                return result;
            }
            // Input is exhausted, so the operators left on the stack are emitted top first. In the
            // reversed output this means the reversed stack goes in front of the output list.
            if (state.Item1.IsEmpty)
            {
                return FSharpOption<FSharpList<Term>>.Some(ListModule.Append(ListModule.Reverse(state.Item3), state.Item2));
            }
            return null;
        }

        /// <summary>
        /// Starts the parser with empty output and an empty stack. A null result, caused by tokens
        /// no matcher accepts, is reported as a bad internal state.
        /// </summary>
        internal static FSharpList<Term> initExpression(FSharpList<Token> tokens)
        {
            ParserState input = new ParserState(tokens, FSharpList<Term>.Empty, FSharpList<Term>.Empty);
            FSharpOption<FSharpList<Term>> result = parseTokens(input);
            if (result != null)
            {
                return result.Value;
            }
            throw new Exception(ErrorStrings.BadInternalState());
        }

        /// <summary>
        /// Tokenizes and parses only. The result records no parameter or field references; later
        /// stages add them.
        /// </summary>
        internal static ParsedExpression parseExpression(string formula)
        {
            return new ParsedExpression(initExpression(Syntax.tokenize(formula)), FSharpList<string>.Empty, FSharpList<string>.Empty);
        }

        /// <summary>
        /// Rewrites each curried operator using the term right after it in the reversed postfix
        /// list, which is the operand pushed last before the operator. The pair becomes one
        /// operator of lower arity with the same precedence and associativity. The loop conses onto
        /// parsedTerms and reverses at the end, so the order is kept. An operator that ends the
        /// list is copied unchanged.
        /// </summary>
        internal static FSharpList<Term> expandContractedOperators(FSharpList<Term> terms, FSharpList<Term> parsedTerms)
        {
            while (!terms.IsEmpty)
            {
                Term head = terms.Head;
                if (head.IsOperator && !terms.Tail.IsEmpty)
                {
                    Term.Operator @operator = (Term.Operator)head;
                    if (@operator.Item1.IsCurriedBinary)
                    {
                        Func.CurriedBinary curriedBinary = (Func.CurriedBinary)@operator.Item1;
                        Term argument = terms.Tail.Head;
                        // The fixed operand must already be a constant. Anything else, such as a
                        // field reference, is reported as a missing required parameter.
                        if (!argument.IsArgument)
                        {
                            throw new Exception(ErrorStrings.RequiredParameterNotSpecified());
                        }
                        // Item2 of the curried pair is applied to the constant cell and gives the
                        // one-argument function. Both terms are replaced by the single new
                        // operator, so the operand is consumed here.
                        Func unary = Func.NewUnary(curriedBinary.Item.Item2.Invoke(((Term.Argument)argument).Item));
                        parsedTerms = FSharpList<Term>.Cons(Term.NewOperator(unary, @operator.Item2, @operator.Item3), parsedTerms);
                        terms = terms.Tail.Tail;
                        continue;
                    }
                    if (@operator.Item1.IsCurriedTernary)
                    {
                        Func.CurriedTernary curriedTernary = (Func.CurriedTernary)@operator.Item1;
                        Term argument = terms.Tail.Head;
                        if (!argument.IsArgument)
                        {
                            throw new Exception(ErrorStrings.RequiredParameterNotSpecified());
                        }
                        // Same contraction one arity up: a curried ternary and its constant become
                        // a binary operator.
                        Func binary = Func.NewBinary(curriedTernary.Item.Item2.Invoke(((Term.Argument)argument).Item));
                        parsedTerms = FSharpList<Term>.Cons(Term.NewOperator(binary, @operator.Item2, @operator.Item3), parsedTerms);
                        terms = terms.Tail.Tail;
                        continue;
                    }
                }
                parsedTerms = FSharpList<Term>.Cons(head, parsedTerms);
                terms = terms.Tail;
            }
            return ListModule.Reverse(parsedTerms);
        }

        internal static ParsedExpression expandContractedOperators(ParsedExpression expression)
        {
            return new ParsedExpression(expandContractedOperators(expression.expression, FSharpList<Term>.Empty), expression.referencedParams, expression.referencedFields);
        }

        /// <summary>
        /// Replaces each parameter reference with an Argument holding the parameter's current
        /// Result. The names found, in order and with repeats, are prepended to referencedParams.
        /// </summary>
        internal static ParsedExpression replaceRefParamsWithCells(Model model, ParsedExpression expression)
        {
            List<string> replacedParams = new List<string>();
            FSharpList<Term> terms = ListModule.Map(FSharpFunc<Term, Term>.FromConverter(term => resolveParameter(model, replacedParams, term)), expression.expression);
            return new ParsedExpression(terms, ListModule.Append(SeqModule.ToList(replacedParams), expression.referencedParams), expression.referencedFields);
        }

        /// <summary>
        /// Throws when the model has no parameter of that name or its Result is None. The name is
        /// recorded before either check.
        /// </summary>
        private static Term resolveParameter(Model model, List<string> replacedParams, Term term)
        {
            if (!term.IsRefParam)
            {
                return term;
            }
            string name = ((Term.RefParam)term).Item;
            replacedParams.Add(name);
            // string.Equals on two strings compares ordinally, so names must match in case; the
            // first parameter with that name is used.
            ParameterBase parameter = model.Parameters.FirstOrDefault(param => string.Equals(param.Name, name));
            if (parameter == null)
            {
                throw new Exception(string.Format("Expression parse failed: could not find parameter {0} in model", name));
            }
            FSharpOption<Cell> result = parameter.Result;
            if (result == null)
            {
                throw new Exception(string.Format("Expression parse failed: parameter {0} has no valid result to evaluate", parameter.Name));
            }
            return Term.NewArgument(result.Value);
        }

        /// <summary>
        /// Turns each by-name field reference into a column-number reference using the dataset's
        /// GetFieldIndex, and prepends the replaced names to referencedFields. bindToDataset runs
        /// this after bindExpression, so field references brought in by inlined formulas are
        /// converted too.
        /// </summary>
        internal static ParsedExpression replaceRefFieldsWithIndices(Dataset dataset, ParsedExpression expression)
        {
            List<string> replacedFields = new List<string>();
            FSharpList<Term> terms = ListModule.Map(FSharpFunc<Term, Term>.FromConverter(term =>
            {
                if (!term.IsRefField)
                {
                    return term;
                }
                string name = ((Term.RefField)term).Item;
                replacedFields.Add(name);
                return Term.NewRefFieldNo(dataset.GetFieldIndex(name));
            }), expression.expression);
            return new ParsedExpression(terms, expression.referencedParams, ListModule.Append(SeqModule.ToList(replacedFields), expression.referencedFields));
        }

        /// <summary>
        /// Records field names without changing any terms, prepending them to referencedFields with
        /// repeats kept.
        /// </summary>
        internal static ParsedExpression collectReferencedFields(ParsedExpression input)
        {
            List<string> referencedFields = new List<string>();
            foreach (Term term in input.expression)
            {
                if (term.IsRefField)
                {
                    referencedFields.Add(((Term.RefField)term).Item);
                }
            }
            return new ParsedExpression(input.expression, input.referencedParams, ListModule.Append(SeqModule.ToList(referencedFields), input.referencedFields));
        }

        /// <summary>
        /// Same as collectReferencedFields but for parameter references, which are left unresolved.
        /// </summary>
        internal static ParsedExpression collectReferencedParameterNames(ParsedExpression input)
        {
            List<string> referencedParams = new List<string>();
            foreach (Term term in input.expression)
            {
                if (term.IsRefParam)
                {
                    referencedParams.Add(((Term.RefParam)term).Item);
                }
            }
            return new ParsedExpression(input.expression, ListModule.Append(SeqModule.ToList(referencedParams), input.referencedParams), input.referencedFields);
        }

        /// <summary>
        /// Lists the formula names passed to Evaluate operators. In the reversed postfix list an
        /// operator's last operand follows it, so the term after an Evaluate is its argument. Names
        /// are consed, so they come out in reverse order of appearance.
        /// </summary>
        internal static FSharpList<string> collectFormulas(FSharpList<Term> terms, FSharpList<string> formulas)
        {
            while (!terms.IsEmpty)
            {
                Term head = terms.Head;
                if (head.IsOperator && ((Term.Operator)head).Item1.IsEvaluate && !terms.Tail.IsEmpty)
                {
                    Term argument = terms.Tail.Head;
                    Cell cell = argument.IsArgument ? ((Term.Argument)argument).Item : null;
                    // A text argument is recorded and an empty-cell argument is skipped. A
                    // non-constant argument, or a constant that is neither text nor empty, is a
                    // parse error. The argument term is skipped together with its operator.
                    if (cell != null && cell.IsText)
                    {
                        formulas = FSharpList<string>.Cons(((Cell.Text)cell).Item, formulas);
                    }
                    else if (cell == null || !cell.IsNothing)
                    {
                        throw new Exception(ErrorStrings.ExpressionParseError());
                    }
                    terms = terms.Tail.Tail;
                    continue;
                }
                terms = terms.Tail;
            }
            return formulas;
        }

        internal static FSharpList<string> referencedFormulas(ParsedExpression expression)
        {
            return collectFormulas(expression.expression, FSharpList<string>.Empty);
        }

        /// <summary>
        /// Reads count constant cells from the top of a folding stack, top first, so cells[0] is
        /// the rightmost operand. Returns null when the stack is too short or any of those entries
        /// is not an Argument, which marks the subexpression as not foldable.
        /// </summary>
        private static Cell[] topArguments(FSharpList<Term> stack, int count)
        {
            Cell[] cells = new Cell[count];
            for (int i = 0; i < count; i++)
            {
                if (stack.IsEmpty || !stack.Head.IsArgument)
                {
                    return null;
                }
                cells[i] = ((Term.Argument)stack.Head).Item;
                stack = stack.Tail;
            }
            return cells;
        }

        /// <summary>
        /// Pops count entries and pushes the folded cell. Callers use it only after topArguments
        /// has confirmed that count Arguments are there.
        /// </summary>
        private static FSharpList<Term> replaceTop(FSharpList<Term> stack, int count, Cell result)
        {
            for (int i = 0; i < count; i++)
            {
                stack = stack.Tail;
            }
            return FSharpList<Term>.Cons(Term.NewArgument(result), stack);
        }

        /// <summary>
        /// Partial evaluator over postfix terms. input is in postfix order, and output is a stack
        /// with its top at the head. Operators whose operands are all constants are computed now
        /// and replaced by their result; the rest are kept. A kept operator on top makes
        /// topArguments fail for whatever uses it, so non-constant subtrees stay intact. Returns
        /// the terms in postfix order.
        /// </summary>
        internal static FSharpList<Term> foldConstantTerms(FSharpOption<ActionBase> callerAction, FSharpOption<FSharpSet<string>> fields, Model model, FSharpList<Term> input, FSharpList<Term> output)
        {
            while (!input.IsEmpty)
            {
                Term head = input.Head;
                input = input.Tail;
                if (head.IsArgument || head.IsRefField || head.IsRefFieldNo)
                {
                    output = FSharpList<Term>.Cons(head, output);
                    continue;
                }
                // Parameters must already be replaced by replaceRefParamsWithCells; a leftover
                // reference is reported through Helper.systemfail.
                if (head.IsRefParam)
                {
                    return Helper.systemfail<FSharpList<Term>>(ErrorStrings.BugEncodingExpressions());
                }
                if (!head.IsOperator)
                {
                    throw new Exception(ErrorStrings.BadInternalState());
                }
                Func func = ((Term.Operator)head).Item1;
                // Named constants are looked up through ExpressionLexer.tryFindConstant and become
                // Arguments. An unknown name is reported through Helper.systemfail.
                if (func.IsConstantNullary)
                {
                    string name = ((Func.ConstantNullary)func).Item;
                    FSharpOption<Cell> constant = ExpressionLexer.tryFindConstant(name);
                    if (constant == null)
                    {
                        return Helper.systemfail<FSharpList<Term>>(string.Format("Expression parse failed: unknown constant {0}", name));
                    }
                    output = FSharpList<Term>.Cons(Term.NewArgument(constant.Value), output);
                    continue;
                }
                if (func.IsUnary || func.IsUnpropagatedUnary)
                {
                    Cell[] args = topArguments(output, 1);
                    if (args == null)
                    {
                        output = FSharpList<Term>.Cons(head, output);
                        continue;
                    }
                    Cell result;
                    if (func.IsUnary)
                    {
                        // A plain unary passes an error operand through without calling its
                        // function. The unpropagated variant hands the error to its function.
                        result = args[0].IsError ? args[0] : ((Func.Unary)func).Item.Invoke(args[0]);
                    }
                    else
                    {
                        result = ((Func.UnpropagatedUnary)func).Item.Invoke(args[0]);
                    }
                    output = replaceTop(output, 1, result);
                    continue;
                }
                // Model and action lookups must be resolved while binding. Their operand has to be
                // constant text by now; otherwise this throws instead of keeping the operator,
                // since parseTerms does not evaluate these lookups.
                if (func.IsModelLookup || func.IsActionLookup)
                {
                    Cell[] args = topArguments(output, 1);
                    if (args == null || !args[0].IsText)
                    {
                        throw new Exception("Expression parse failed: expected a text argument");
                    }
                    string name = ((Cell.Text)args[0]).Item;
                    Cell result = func.IsModelLookup
                        ? SpecialFunctions.modelLookup(model, name)
                        : SpecialFunctions.actionLookup(callerAction, model, name);
                    output = replaceTop(output, 1, result);
                    continue;
                }
                // Field lookups need the field-name set. bindToDataset passes the dataset's field
                // names, while bindGlobal, parseGlobal and the reference collectors pass none, so
                // a field lookup on those paths throws.
                if (func.IsFieldLookup)
                {
                    if (fields == null)
                    {
                        throw new Exception("Expression parse failed: field lookup requires a dataset");
                    }
                    FSharpSet<string> fieldSet = fields.Value;
                    Cell[] args = topArguments(output, 1);
                    if (args != null)
                    {
                        Cell result = args[0].IsError ? args[0] : SpecialFunctions.fieldLookup(fieldSet, args[0]);
                        output = replaceTop(output, 1, result);
                        continue;
                    }
                    // With a non-constant operand, the lookup becomes a plain unary operator over
                    // the field set. parseTerms can then run it per row, and as a plain unary it
                    // skips error operands.
                    FSharpFunc<Cell, Cell> lookup = FSharpFunc<Cell, Cell>.FromConverter(cell => SpecialFunctions.fieldLookup(fieldSet, cell));
                    output = FSharpList<Term>.Cons(Term.NewOperator(Func.NewUnary(lookup), 20, Associativity.Left), output);
                    continue;
                }
                // The binary kinds differ in error handling. Binary returns the left error, else
                // the right error, before calling its function. Unpropagated passes errors in.
                // Conditional short-circuits only on a left error and lets the function see a
                // right error.
                if (func.IsBinary || func.IsUnpropagatedBinary || func.IsConditionalBinary)
                {
                    Cell[] args = topArguments(output, 2);
                    if (args == null)
                    {
                        output = FSharpList<Term>.Cons(head, output);
                        continue;
                    }
                    // topArguments returns the top first, so the right operand is args[0]. For
                    // example, for postfix 2 3 op, args is [3, 2], left is 2 and right is 3, and
                    // both constants are replaced by one Argument holding the result.
                    Cell left = args[1];
                    Cell right = args[0];
                    Cell result;
                    if (func.IsBinary)
                    {
                        if (left.IsError)
                        {
                            result = left;
                        }
                        else if (right.IsError)
                        {
                            result = right;
                        }
                        else
                        {
                            result = ((Func.Binary)func).Item.Invoke(new Tuple<Cell, Cell>(left, right));
                        }
                    }
                    else if (func.IsUnpropagatedBinary)
                    {
                        result = ((Func.UnpropagatedBinary)func).Item.Invoke(new Tuple<Cell, Cell>(left, right));
                    }
                    else
                    {
                        result = left.IsError ? left : ((Func.ConditionalBinary)func).Item.Invoke(new Tuple<Cell, Cell>(left, right));
                    }
                    output = replaceTop(output, 2, result);
                    continue;
                }
                // Ternaries follow the same pattern, with args[2] as the left operand. Ternary
                // checks left, middle, then right for errors; ConditionalTernary checks only the
                // left.
                if (func.IsTernary || func.IsConditionalTernary)
                {
                    Cell[] args = topArguments(output, 3);
                    if (args == null)
                    {
                        output = FSharpList<Term>.Cons(head, output);
                        continue;
                    }
                    Cell left = args[2];
                    Cell middle = args[1];
                    Cell right = args[0];
                    Cell result;
                    if (func.IsTernary)
                    {
                        if (left.IsError)
                        {
                            result = left;
                        }
                        else if (middle.IsError)
                        {
                            result = middle;
                        }
                        else if (right.IsError)
                        {
                            result = right;
                        }
                        else
                        {
                            result = ((Func.Ternary)func).Item.Invoke(new Tuple<Cell, Cell, Cell>(left, middle, right));
                        }
                    }
                    else
                    {
                        result = left.IsError ? left : ((Func.ConditionalTernary)func).Item.Invoke(new Tuple<Cell, Cell, Cell>(left, middle, right));
                    }
                    output = replaceTop(output, 3, result);
                    continue;
                }
                // Any other operator, such as a nullary, Evaluate or curried one, is kept as it is
                // for later stages.
                output = FSharpList<Term>.Cons(head, output);
            }
            return ListModule.Reverse(output);
        }

        /// <summary>
        /// Reverses the stored reversed-postfix list into postfix order for folding, then reverses
        /// the postfix result back so the stored order is unchanged.
        /// </summary>
        internal static ParsedExpression foldConstants(FSharpOption<ActionBase> callerAction, FSharpOption<FSharpSet<string>> fields, Model model, ParsedExpression expression)
        {
            FSharpList<Term> folded = foldConstantTerms(callerAction, fields, model, ListModule.Reverse(expression.expression), FSharpList<Term>.Empty);
            return new ParsedExpression(ListModule.Reverse(folded), expression.referencedParams, expression.referencedFields);
        }

        /// <summary>
        /// Replaces each Evaluate operator that has a constant text argument with the terms of that
        /// formula. The formula is itself parsed, parameter-resolved, folded and inlined, so
        /// formulas may name further formulas. appendExpression merges the inner terms and
        /// references into output. Output terms are consed and reversed at the end.
        /// </summary>
        internal static ParsedExpression inlineFormulaTerms(FSharpOption<ActionBase> callerAction, FSharpOption<FSharpSet<string>> fields, Model model, FSharpList<Term> remaining, ParsedExpression output)
        {
            while (!remaining.IsEmpty)
            {
                Term head = remaining.Head;
                if (head.IsOperator && ((Term.Operator)head).Item1.IsEvaluate && !remaining.Tail.IsEmpty)
                {
                    Term argument = remaining.Tail.Head;
                    FSharpList<Term> rest = remaining.Tail.Tail;
                    Cell cell = argument.IsArgument ? ((Term.Argument)argument).Item : null;
                    if (cell != null && cell.IsText)
                    {
                        string formula = ((Cell.Text)cell).Item;
                        ParsedExpression inner = inlineFormulas(callerAction, fields, model, foldConstants(callerAction, fields, model, replaceRefParamsWithCells(model, parseExpression(formula))));
                        output = ParsedExpressionModule.appendExpression(inner, output);
                        remaining = rest;
                        continue;
                    }
                    // An empty-cell argument drops the Evaluate operator and keeps the empty cell
                    // in its place. Any other argument is a parse error.
                    if (cell != null && cell.IsNothing)
                    {
                        output = new ParsedExpression(FSharpList<Term>.Cons(argument, output.expression), output.referencedParams, output.referencedFields);
                        remaining = rest;
                        continue;
                    }
                    throw new Exception(ErrorStrings.ExpressionParseError());
                }
                output = new ParsedExpression(FSharpList<Term>.Cons(head, output.expression), output.referencedParams, output.referencedFields);
                remaining = remaining.Tail;
            }
            return new ParsedExpression(ListModule.Reverse(output.expression), output.referencedParams, output.referencedFields);
        }

        internal static ParsedExpression inlineFormulas(FSharpOption<ActionBase> callerAction, FSharpOption<FSharpSet<string>> fields, Model model, ParsedExpression expression)
        {
            return inlineFormulaTerms(callerAction, fields, model, expression.expression, new ParsedExpression(FSharpList<Term>.Empty, expression.referencedParams, expression.referencedFields));
        }

        /// <summary>
        /// Binding order matters. Parameters become constants first, so the first fold can compute
        /// formula names built from them, and inlining needs those names as constant text. The
        /// second fold simplifies the inlined terms. Curried operators are contracted last, once
        /// their fixed operands have been folded to constants.
        /// </summary>
        internal static ParsedExpression bindExpression(FSharpOption<ActionBase> callerAction, FSharpOption<FSharpSet<string>> fields, Model model, ParsedExpression expression)
        {
            return expandContractedOperators(foldConstants(callerAction, fields, model, inlineFormulas(callerAction, fields, model, foldConstants(callerAction, fields, model, replaceRefParamsWithCells(model, expression)))));
        }

        /// <summary>
        /// Rejects any field reference, by name or by column number, with an error saying global
        /// expressions cannot reference fields.
        /// </summary>
        internal static ParsedExpression verifyNoFieldReferences(ParsedExpression expression)
        {
            foreach (Term term in expression.expression)
            {
                if (term.IsRefField || term.IsRefFieldNo)
                {
                    throw new Exception("Expression parse failed: a global expression cannot reference fields");
                }
            }
            return expression;
        }

        /// <summary>
        /// Adapts a two-argument delegate to the curried RowFunc shape (dataset, then row index,
        /// giving a cell) that parseTerms composes.
        /// </summary>
        private static RowFunc toRowFunc(System.Func<Dataset, int, Cell> fn)
        {
            return RowFunc.FromConverter(ds => FSharpFunc<int, Cell>.FromConverter(row => fn(ds, row)));
        }

        /// <summary>
        /// Calls a RowFunc with both arguments at once through InvokeFast.
        /// </summary>
        private static Cell invoke(RowFunc fn, Dataset ds, int row)
        {
            return FSharpFunc<Dataset, int>.InvokeFast(fn, ds, row);
        }

        /// <summary>
        /// Calls the nullary function on every evaluation, passing null as the F# unit value, so
        /// its result is not kept between rows.
        /// </summary>
        internal static RowFunc nullaryToFunc(FSharpFunc<Unit, Cell> fn)
        {
            return toRowFunc((ds, row) => fn.Invoke(null));
        }

        internal static RowFunc constantToFunc(Cell cell)
        {
            return toRowFunc((ds, row) => cell);
        }

        /// <summary>
        /// Reads the column fixed at binding time from the dataset supplied at evaluation. An error
        /// cell there is replaced by a missing-column error naming that column.
        /// </summary>
        internal static RowFunc fieldToFunc(int col)
        {
            return toRowFunc((ds, row) =>
            {
                Cell cell = ds.Fields[col][row];
                if (cell.IsError)
                {
                    return Cell.NewError(ErrorStrings.DatasetMissingColumn(ds.Fields[col].Name));
                }
                return cell;
            });
        }

        /// <summary>
        /// Compiles postfix terms into one RowFunc using a stack of RowFuncs with its top at the
        /// head. Operands push constant or column readers. Each operator pops its operands and
        /// pushes a closure that evaluates them for the given row and then applies its function.
        /// For example, postfix 2 field op leaves one closure that reads the field and combines it
        /// with 2 on every call.
        /// </summary>
        internal static RowFunc parseTerms(FSharpList<Term> terms, FSharpList<RowFunc> stack)
        {
            foreach (Term term in terms)
            {
                if (term.IsArgument)
                {
                    stack = FSharpList<RowFunc>.Cons(constantToFunc(((Term.Argument)term).Item), stack);
                    continue;
                }
                if (term.IsRefFieldNo)
                {
                    stack = FSharpList<RowFunc>.Cons(fieldToFunc(((Term.RefFieldNo)term).Item), stack);
                    continue;
                }
                if (term.IsRefField)
                {
                    // Field names must already be column numbers from replaceRefFieldsWithIndices;
                    // a leftover name is reported through Helper.systemfail.
                    return Helper.systemfail<RowFunc>(ErrorStrings.BugEncodingExpressions());
                }
                if (!term.IsOperator)
                {
                    throw new Exception(ErrorStrings.BadInternalState());
                }
                Func func = ((Term.Operator)term).Item1;
                if (func.IsNullary)
                {
                    stack = FSharpList<RowFunc>.Cons(nullaryToFunc(((Func.Nullary)func).Item), stack);
                    continue;
                }
                if (func.IsUnary || func.IsUnpropagatedUnary)
                {
                    if (stack.IsEmpty)
                    {
                        throw new Exception(ErrorStrings.BadInternalState());
                    }
                    RowFunc arg = stack.Head;
                    RowFunc call;
                    if (func.IsUnary)
                    {
                        FSharpFunc<Cell, Cell> fn = ((Func.Unary)func).Item;
                        call = toRowFunc((ds, row) =>
                        {
                            Cell value = invoke(arg, ds, row);
                            return value.IsError ? value : fn.Invoke(value);
                        });
                    }
                    else
                    {
                        FSharpFunc<Cell, Cell> fn = ((Func.UnpropagatedUnary)func).Item;
                        call = toRowFunc((ds, row) => fn.Invoke(invoke(arg, ds, row)));
                    }
                    stack = FSharpList<RowFunc>.Cons(call, stack.Tail);
                    continue;
                }
                if (func.IsBinary || func.IsUnpropagatedBinary || func.IsConditionalBinary)
                {
                    if (stack.IsEmpty || stack.Tail.IsEmpty)
                    {
                        throw new Exception(ErrorStrings.BadInternalState());
                    }
                    RowFunc rightArg = stack.Head;
                    RowFunc leftArg = stack.Tail.Head;
                    RowFunc call;
                    if (func.IsBinary)
                    {
                        FSharpFunc<Tuple<Cell, Cell>, Cell> fn = ((Func.Binary)func).Item;
                        // Both operands are evaluated before the error checks, so the right side
                        // is still evaluated when the left is an error. Errors are checked left
                        // first.
                        call = toRowFunc((ds, row) =>
                        {
                            Cell left = invoke(leftArg, ds, row);
                            Cell right = invoke(rightArg, ds, row);
                            if (left.IsError)
                            {
                                return left;
                            }
                            if (right.IsError)
                            {
                                return right;
                            }
                            return fn.Invoke(new Tuple<Cell, Cell>(left, right));
                        });
                    }
                    else if (func.IsUnpropagatedBinary)
                    {
                        FSharpFunc<Tuple<Cell, Cell>, Cell> fn = ((Func.UnpropagatedBinary)func).Item;
                        call = toRowFunc((ds, row) => fn.Invoke(new Tuple<Cell, Cell>(invoke(leftArg, ds, row), invoke(rightArg, ds, row))));
                    }
                    else
                    {
                        FSharpFunc<Tuple<Cell, Cell>, Cell> fn = ((Func.ConditionalBinary)func).Item;
                        call = toRowFunc((ds, row) =>
                        {
                            Cell left = invoke(leftArg, ds, row);
                            Cell right = invoke(rightArg, ds, row);
                            if (left.IsError)
                            {
                                return left;
                            }
                            return fn.Invoke(new Tuple<Cell, Cell>(left, right));
                        });
                    }
                    // Drops both consumed operands and pushes the combined closure.
                    stack = FSharpList<RowFunc>.Cons(call, stack.Tail.Tail);
                    continue;
                }
                if (func.IsTernary || func.IsConditionalTernary)
                {
                    if (stack.IsEmpty || stack.Tail.IsEmpty || stack.Tail.Tail.IsEmpty)
                    {
                        throw new Exception(ErrorStrings.BadInternalState());
                    }
                    RowFunc rightArg = stack.Head;
                    RowFunc middleArg = stack.Tail.Head;
                    RowFunc leftArg = stack.Tail.Tail.Head;
                    RowFunc call;
                    if (func.IsTernary)
                    {
                        FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> fn = ((Func.Ternary)func).Item;
                        // All three operands are evaluated first; errors are then reported in the
                        // order left, middle, right.
                        call = toRowFunc((ds, row) =>
                        {
                            Cell left = invoke(leftArg, ds, row);
                            Cell middle = invoke(middleArg, ds, row);
                            Cell right = invoke(rightArg, ds, row);
                            if (left.IsError)
                            {
                                return left;
                            }
                            if (middle.IsError)
                            {
                                return middle;
                            }
                            if (right.IsError)
                            {
                                return right;
                            }
                            return fn.Invoke(new Tuple<Cell, Cell, Cell>(left, middle, right));
                        });
                    }
                    else
                    {
                        FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> fn = ((Func.ConditionalTernary)func).Item;
                        call = toRowFunc((ds, row) =>
                        {
                            Cell left = invoke(leftArg, ds, row);
                            Cell middle = invoke(middleArg, ds, row);
                            Cell right = invoke(rightArg, ds, row);
                            if (left.IsError)
                            {
                                return left;
                            }
                            return fn.Invoke(new Tuple<Cell, Cell, Cell>(left, middle, right));
                        });
                    }
                    stack = FSharpList<RowFunc>.Cons(call, stack.Tail.Tail.Tail);
                    continue;
                }
                // foldConstantTerms replaces field lookups and computes action lookups, so one
                // reaching this point is reported as a bad internal state.
                if (func.IsFieldLookup || func.IsActionLookup)
                {
                    throw new Exception(ErrorStrings.BadInternalState());
                }
                // Any other operator kind, such as a named constant, Evaluate or curried operator
                // that the binding stages replace, is reported through Helper.systemfail.
                return Helper.systemfail<RowFunc>(ErrorStrings.BugEncodingExpressions());
            }
            // A well-formed expression leaves exactly one function. An empty stack or leftover
            // operands is reported as a bad internal state.
            if (stack.IsEmpty || !stack.Tail.IsEmpty)
            {
                throw new Exception(ErrorStrings.BadInternalState());
            }
            return stack.Head;
        }

        /// <summary>
        /// Reverses the stored terms into postfix order and pairs the parsed expression with its
        /// compiled function.
        /// </summary>
        internal static ExpressionLambda toCodePath(ParsedExpression expression)
        {
            return new ExpressionLambda(expression, parseTerms(ListModule.Reverse(expression.expression), FSharpList<RowFunc>.Empty));
        }

        /// <summary>
        /// Full dataset binding. The field-name set lets foldConstantTerms handle field lookups.
        /// Field names then become column indices, the reference lists go through
        /// distinctReferences, and the terms are compiled.
        /// </summary>
        internal static ExpressionLambda bindToDataset(FSharpOption<ActionBase> callerAction, Dataset dataset, Model model, ParsedExpression expression)
        {
            FSharpSet<string> fieldSet = new FSharpSet<string>(dataset.FieldNames);
            FSharpOption<FSharpSet<string>> fields = FSharpOption<FSharpSet<string>>.Some(fieldSet);
            return toCodePath(ParsedExpressionModule.distinctReferences(replaceRefFieldsWithIndices(dataset, bindExpression(callerAction, fields, model, expression))));
        }

        /// <summary>
        /// Binds without a dataset: no field set is passed, and any field reference is rejected
        /// before compiling.
        /// </summary>
        internal static ExpressionLambda bindGlobal(FSharpOption<ActionBase> callerAction, Model model, ParsedExpression expression)
        {
            return toCodePath(ParsedExpressionModule.distinctReferences(verifyNoFieldReferences(bindExpression(callerAction, null, model, expression))));
        }

        public static ExpressionLambda parse(FSharpOption<ActionBase> callerAction, Dataset dataset, Model model, string formula)
        {
            return bindToDataset(callerAction, dataset, model, parseExpression(formula));
        }

        /// <summary>
        /// Parses the text, then follows the same steps as bindGlobal.
        /// </summary>
        public static ExpressionLambda parseGlobal(FSharpOption<ActionBase> callerAction, Model model, string formula)
        {
            ParsedExpression input = parseExpression(formula);
            return toCodePath(ParsedExpressionModule.distinctReferences(verifyNoFieldReferences(bindExpression(callerAction, null, model, input))));
        }

        /// <summary>
        /// Resolves parameters, folds, and inlines formulas without a dataset and without
        /// compiling. Returns the terms together with the references gathered along the way,
        /// including those of inlined formulas. Every referenced parameter needs a Result here,
        /// because replaceRefParamsWithCells throws otherwise.
        /// </summary>
        public static ParsedExpression collectAllReferencedParametersAndFields(FSharpOption<ActionBase> callerAction, Model model, string formula)
        {
            return ParsedExpressionModule.distinctReferences(inlineFormulas(callerAction, null, model, foldConstants(callerAction, null, model, replaceRefParamsWithCells(model, parseExpression(formula)))));
        }

        /// <summary>
        /// Lighter reference scan. Names are collected straight from the parsed terms without
        /// resolving them, and formula references are sought only when an Evaluate operator is
        /// present.
        /// </summary>
        public static ExpressionReferences collectReferencedParametersAndFields(FSharpOption<ActionBase> callerAction, Model model, string formula)
        {
            ParsedExpression expression = ParsedExpressionModule.distinctReferences(collectReferencedParameterNames(collectReferencedFields(parseExpression(formula))));
            bool hasFormulas = expression.expression.Any(term => term.IsOperator && ((Term.Operator)term).Item1.IsEvaluate);
            if (hasFormulas)
            {
                // When every referenced parameter has a Result, parameters are substituted and
                // constants folded, so the Evaluate arguments become text that referencedFormulas
                // can read.
                bool allParamsResolved = expression.referencedParams.All(name => model.Parameters.FindByName(name).Result != null);
                if (allParamsResolved)
                {
                    return new ExpressionReferences(expression.referencedParams, expression.referencedFields, referencedFormulas(foldConstants(callerAction, null, model, replaceRefParamsWithCells(model, expression))));
                }
                // Otherwise the formula names cannot be computed, and the whole formula text is
                // returned as the only formula reference.
                return new ExpressionReferences(expression.referencedParams, expression.referencedFields, FSharpList<string>.Cons(formula, FSharpList<string>.Empty));
            }
            return new ExpressionReferences(expression.referencedParams, expression.referencedFields, FSharpList<string>.Empty);
        }

        /// <summary>
        /// Builds an expression made of one by-name column reference and binds it exactly like a
        /// parsed formula.
        /// </summary>
        public static ExpressionLambda fromColumnName(FSharpOption<ActionBase> callerAction, Dataset dataset, Model model, string columnName)
        {
            FSharpList<Term> expression = FSharpList<Term>.Cons(Term.NewRefField(columnName), FSharpList<Term>.Empty);
            return bindToDataset(callerAction, dataset, model, new ParsedExpression(expression, FSharpList<string>.Empty, FSharpList<string>.Empty));
        }

        /// <summary>
        /// Lambda that returns the given cell for every row; no binding step is needed.
        /// </summary>
        public static ExpressionLambda fromCell(Cell cell)
        {
            FSharpList<Term> expression = FSharpList<Term>.Cons(Term.NewArgument(cell), FSharpList<Term>.Empty);
            return toCodePath(new ParsedExpression(expression, FSharpList<string>.Empty, FSharpList<string>.Empty));
        }

        /// <summary>
        /// Checks syntax only: tokenizing and the shunting-yard pass, with no parameter, formula or
        /// field binding. Returns an empty string on success, otherwise the exception's message. A
        /// null formula fails at Trim inside the try block and also yields a message.
        /// </summary>
        public static string getParseError(string formula)
        {
            try
            {
                parseExpression(formula.Trim());
                return String.Empty;
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }
    }
}
