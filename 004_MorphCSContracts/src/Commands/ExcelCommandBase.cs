/*
 * Abstract base for commands that act on an Excel workbook, each bound to the ExcelCommandAction
 * that owns it. It keeps that action and exposes the action's first input dataset. It supplies
 * do-nothing defaults for collecting parameter and column names, for validation and for reading
 * XML, and its Save returns null. Subclasses must supply the description text, the documentation
 * and Clone, which builds a copy bound to a given action.
 */
namespace Morph.CSContracts.Commands;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandBase
/// </summary>
public abstract class ExcelCommandBase : IActionCommand
{
    private ExcelCommandAction commandAction;

    public ExcelCommandBase(ExcelCommandAction action)
    {
        SetAction(action);
    }

    public abstract string GetDescription(TypifiedPath fileName);

    public abstract void GenerateDocumentation(Step step, TypifiedPath fileName);

    public ExcelCommandAction Action => commandAction;

    private void SetAction(ExcelCommandAction a) => commandAction = a;

    /// <summary>
    /// The null-conditional access returns null when no action is bound, so subclasses pass a
    /// possibly null dataset on to validation.
    /// </summary>
    public MetaDataset FirstInput => Action?.FirstInput;

    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    public virtual void Read(XElement data)
    {
    }

    public virtual XElement Save(string name) => null;

    public abstract ExcelCommandBase Clone(ExcelCommandAction action);

    #region IActionCommand
    /// <summary>
    /// Explicit interface member that exposes the strongly typed action as ActionBase to code
    /// holding only IActionCommand.
    /// </summary>
    ActionBase IActionCommand.Action => Action;
    #endregion
}
