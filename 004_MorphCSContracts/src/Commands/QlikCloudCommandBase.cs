/*
 * Base class for Qlik Cloud commands. It keeps the owning QlikCloudCommandAction and exposes it
 * through IActionCommand as an ActionBase. Validation, collection, Read and Save do nothing by
 * default. Subclasses must supply the description, the documentation and Clone.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands;

public abstract class QlikCloudCommandBase : IActionCommand
{
    private QlikCloudCommandAction action;

    public QlikCloudCommandAction Action
    {
        get
        {
            return action;
        }
        set
        {
            action = value;
        }
    }

    /// <summary>
    /// The explicit interface member returns the same action that the typed property holds.
    /// </summary>
    ActionBase IActionCommand.Action => Action;

    protected QlikCloudCommandBase(QlikCloudCommandAction action)
    {
        Action = action;
    }

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public abstract string GetDescription();

    public abstract void GenerateDocumentation(Step step);

    public virtual void Read(XElement data)
    {
    }

    /// <summary>
    /// Returns null by default, so a subclass that needs to be saved must override it.
    /// </summary>
    public virtual XElement Save(string name)
    {
        return null;
    }

    /// <summary>
    /// Takes the target action so a cloned command can be attached to a different owner.
    /// </summary>
    public abstract QlikCloudCommandBase Clone(QlikCloudCommandAction action);
}
