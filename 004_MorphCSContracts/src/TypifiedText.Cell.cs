using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Parameters;
using Morph.DataServices.Expressions;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    public partial class TypifiedText
    {
        /// <summary>
        /// The value the setting stands for, as a cell: a parameter's evaluated result, the first cell of the
        /// column, an expression evaluated as a global formula with the given parameters, or the literal text.
        /// A literal is kept as text when asText is set, and otherwise read as a number, boolean or date where
        /// it reads as one. A failed expression gives an error cell; an unknown parameter or a missing column
        /// throws, as in GetTextValue.
        /// </summary>
        public Cell GetValueAsCell(ParameterCollection parameters, MetaDataset metaDataset, bool asText)
        {
            switch (Type)
            {
                case TypifiedTextType.Parameter:
                    {
                        ParameterBase param = parameters?.FindByName(Value);
                        if (param == null)
                        {
                            throw new Exception("Parameter " + Value + " is not defined.");
                        }
                        return param.Result != null ? param.Result.Value : Cell.Nothing;
                    }
                case TypifiedTextType.FirstValue:
                    return MetaDataset.GetFirstValue(metaDataset, Value);
                case TypifiedTextType.Expression:
                    return EvaluateExpression(parameters, metaDataset);
                default:
                    return asText ? Cell.NewText(Value ?? string.Empty) : Cell.New(Value ?? string.Empty);
            }
        }

        // The expression is compiled as a global formula (no columns) over the parameters' results; the
        // project and module come from the input's action where there is one.
        private Cell EvaluateExpression(ParameterCollection parameters, MetaDataset metaDataset)
        {
            try
            {
                Actions.ActionBase action = (metaDataset as ModelMetaDataset)?.Action;
                Project project = action?.Project;
                var formulaProject = project == null ? null : new Morph.FSContracts.Types.Project(project.FilePath, project.FileName, string.Empty);
                IEnumerable<ParameterBase> items = parameters ?? Enumerable.Empty<ParameterBase>();
                FSharpMap<string, FSharpOption<Cell>> parameterMap = MapModule.OfSeq(items.Select(p => Tuple.Create(p.Name, p.Result)));
                var context = new FormulaContext(formulaProject, FSharpList<ModuleLocation>.Empty, parameterMap, null,
                    action?.Module?.Name ?? string.Empty, null, null, null);
                GlobalFormula formula = FormulaModule.handleError(FormulaModule.compileGlobal(context, Value ?? string.Empty));
                return formula.Execute.Invoke();
            }
            catch (Exception ex)
            {
                return Cell.NewError(ex.Message);
            }
        }
    }
}
