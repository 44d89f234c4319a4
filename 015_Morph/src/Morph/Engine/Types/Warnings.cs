using System;

using Microsoft.FSharp.Core;

using Morph.CSContracts.Locations;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.FSContracts.Translation;
using Morph.CSContracts.Errors;

using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.Engine;

namespace Morph.Engine.Types
{
    public static partial class Warnings
    {
        /// <summary>
        /// Returns None when the action suppresses warnings or no cell is an Error. Otherwise it
        /// returns a warning naming the new column and its error count.
        /// </summary>
        public static FSharpOption<String> getCalculateErrorsWarning(ActionBase action, ColumnBase calculatedColumn, string newColumnName)
        {
            if (action.WarningMode == WarningMode.Suppress)
            {
                return null;
            }
            int errorCount = 0;
            if (calculatedColumn is ConstantColumn)
            {
                ConstantColumn cc = (ConstantColumn)calculatedColumn;
                // A constant column repeats one cell on every row, so an Error constant counts
                // every row. For example, a length of 10 gives 10 errors without reading any
                // items. The exact type comparison does not count subclasses of Cell.Error.
                if (cc.Constant.GetType() == typeof(Cell.Error))
                {
                    errorCount = cc.Length;
                }
            }
            else
            {
                // For a zero-length column, stop is -1, so the loop never runs and no warning is
                // produced.
                int stop = calculatedColumn.Length - 1;
                for (int i = 0; i <= stop; i++)
                {
                    if (calculatedColumn.GetItem(i).GetType() == typeof(Cell.Error))
                    {
                        errorCount = errorCount + 1;
                    }
                }
            }
            if (errorCount > 0)
            {
                return FSharpOption<String>.Some(Warnings.calculateErrors(newColumnName, errorCount));
            }
            return null;
        }

        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> inner;

            internal CurriedStringFunction(FSharpFunc<string, string> inner)
            {
                this.inner = inner;
            }

            /// <summary>
            /// Only forwards to the wrapped function.
            /// </summary>
            public override string Invoke(string value)
            {
                return this.inner.Invoke(value);
            }
        }

        [Serializable]
        internal sealed class CurriedStringFunctionFactory : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> factory;

            internal CurriedStringFunctionFactory(FSharpFunc<string, FSharpFunc<string, string>> factory)
            {
                this.factory = factory;
            }

            /// <summary>
            /// Applies the first argument, then wraps the partially applied function it returns.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> inner = this.factory.Invoke(value);
                return new Warnings.CurriedStringFunction(inner);
            }
        }
    }
}
