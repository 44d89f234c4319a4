using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices.Expressions;

namespace Morph.Engine.Expressions
{
    public static partial class Formula
    {
        /// <summary>
        /// The meta info (parameters, fields, nested formulas) of a global formula in the context of the model;
        /// constant evaluation runs only when the formula has a nested formula. A parse error is thrown.
        /// </summary>
        public static FormulaMetaInfo getMetaInfoForRootFormula( FSharpOption<ActionBase> callerAction, Model model, string expression )
        {
            var context = createGlobalContext( callerAction, model );
            return FormulaModule.handleError( FormulaModule.getMetaInfoForRootFormula( context, expression ) );
        }

        /// <summary>
        /// The meta info of a global formula in the context of the model, after constant evaluation; a parse or
        /// evaluation error is thrown.
        /// </summary>
        public static FormulaMetaInfo getMetaInfo( FSharpOption<ActionBase> callerAction, Model model, string expression )
        {
            var context = createGlobalContext( callerAction, model );
            return FormulaModule.handleError( FormulaModule.getMetaInfo( context, expression ) );
        }
    }
}
