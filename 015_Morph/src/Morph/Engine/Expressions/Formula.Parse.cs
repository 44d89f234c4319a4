using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataServices.Expressions;

namespace Morph.Engine.Expressions
{
    public static partial class Formula
    {
        /// <summary>
        /// Compiles a row formula in the context of the dataset the action handles; a parse or
        /// compile error is thrown (FormulaModule.handleError).
        /// </summary>
        public static Morph.DataServices.Expressions.Formula parse( FSharpOption<ActionBase> callerAction, Dataset dataset, Model model, string expression )
        {
            var context = createContext( callerAction, dataset, model );
            return FormulaModule.handleError( FormulaModule.compile( context, expression ) );
        }

        /// <summary>
        /// Compiles a row formula of the action and gives it with its warning messages.
        /// </summary>
        public static Tuple<Morph.DataServices.Expressions.Formula, string[]> parseWithWarnings( ActionBase action, Dataset dataset, Model model, string expression )
        {
            var formula = parse( FSharpOption<ActionBase>.Some( action ), dataset, model, expression );
            return Tuple.Create( formula, FormulaModule.getWarningMessages( formula.MetaInfo ) );
        }

        /// <summary>
        /// Compiles a global formula (no fields) in the context of the model; a parse or compile
        /// error is thrown.
        /// </summary>
        public static GlobalFormula parseGlobal( FSharpOption<ActionBase> callerAction, Model model, string expression )
        {
            var context = createGlobalContext( callerAction, model );
            return FormulaModule.handleError( FormulaModule.compileGlobal( context, expression ) );
        }

        /// <summary>
        /// Compiles a global formula of the action and gives it with its warning messages.
        /// </summary>
        public static Tuple<GlobalFormula, string[]> parseGlobalWithWarnings( ActionBase action, Model model, string expression )
        {
            var formula = parseGlobal( FSharpOption<ActionBase>.Some( action ), model, expression );
            return Tuple.Create( formula, FormulaModule.getWarningMessages( formula.MetaInfo ) );
        }

        /// <summary>
        /// The formula that reads the named column ("[name]") of the dataset the action handles; an
        /// unknown column is thrown as an error.
        /// </summary>
        public static Morph.DataServices.Expressions.Formula fromColumnName( ActionBase action, Dataset dataset, Model model, string columnName )
        {
            var context = createContext( FSharpOption<ActionBase>.Some( action ), dataset, model );
            return FormulaModule.handleError( FormulaModule.fromColumnName( context, columnName ) );
        }

        /// <summary>
        /// The parse error of an expression text with its message, or None when it parses (the expression editors
        /// show it while the text is typed; nothing is compiled, so unknown columns are not reported here).
        /// </summary>
        public static FSharpOption<FormulaErrorInfo<string>> getParseError( string expression )
        {
            var error = FormulaModule.getParseError( expression );
            return error == null ? null : FSharpOption<FormulaErrorInfo<string>>.Some( FormulaModule.getErrorInfo.Invoke( error.Value ) );
        }
    }
}
