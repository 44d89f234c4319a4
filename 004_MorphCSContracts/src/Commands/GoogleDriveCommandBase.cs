/*
 * Serves as the base for Google Drive commands: it keeps the owning action given to the
 * constructor and exposes that action's first input and project. Text, documentation, XML and
 * cloning are left to subclasses.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;

public abstract class GoogleDriveCommandBase : IActionCommand
{
    private GoogleDriveCommandAction _action;

    public abstract string GetDescription();

    public abstract void GenerateDocumentation(Step step, Project proj);

    public abstract void Read(XElement data);

    public abstract XElement Save(string name);

    public abstract GoogleDriveCommandBase Clone(GoogleDriveCommandAction action);

    public GoogleDriveCommandBase(GoogleDriveCommandAction action) => this.Init(action);

    public GoogleDriveCommandAction Action => this._action;

    private void Init(GoogleDriveCommandAction a) => this._action = a;

    /// <summary>
    /// Uses a null-conditional access, so this returns null instead of throwing when no action is
    /// set.
    /// </summary>
    public MetaDataset FirstInput => this.Action?.FirstInput;

    public Project Project => this.Action?.Project;

    /// <summary>
    /// These are empty defaults; a subclass overrides only the ones its fields need.
    /// </summary>
    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    /// <summary>
    /// An explicit interface member, so callers holding an IActionCommand get the action typed as
    /// ActionBase.
    /// </summary>
    ActionBase IActionCommand.Action => this.Action;
}
