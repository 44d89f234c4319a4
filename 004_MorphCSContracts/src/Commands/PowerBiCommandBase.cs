/*
 * Abstract base for Power BI commands that ties each command to its owning action. It gives
 * default hooks for name collection, validation and XML reading that do nothing, and its Save
 * returns null. Subclasses override only the hooks they need.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands;

public abstract class PowerBiCommandBase : IActionCommand
{
    private PowerBiCommandAction _Action;

    public abstract string GetDescription();
    public abstract void GenerateDocumentation(Step step);
    public abstract PowerBiCommandBase Clone(PowerBiCommandAction action);

    public PowerBiCommandBase(PowerBiCommandAction action)
    {
        Action = action;
    }

    public PowerBiCommandAction Action { get => _Action; set => _Action = value; }
    /// <summary>
    /// This explicit interface member exposes the typed action as ActionBase for callers that only
    /// see IActionCommand.
    /// </summary>
    ActionBase IActionCommand.Action => Action;

    /// <summary>
    /// Null when no action is attached, so subclasses then pass null into their validation calls.
    /// </summary>
    public MetaDataset FirstInput => Action?.FirstInput;

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    public virtual void Read(XElement data)
    {
    }

    public virtual XElement Save(string name)
    {
        return null;
    }
}
