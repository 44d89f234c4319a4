using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Step = Morph.CSContracts.Documentation.Step;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Attributes;
using System;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Base implementation of a Jira command.
  /// </summary>
  public abstract partial class JiraCommandBase : IActionCommand
  {
    /// <summary>
    /// The action is set only in the constructor, so a command stays bound to one action, and Clone
    /// takes the action for the copy.
    /// </summary>
    private JiraCommandAction _action;

    /// <summary>
    /// Get the human-readable descriptive label for the action command.
    /// </summary>
    /// <returns>The action/command description.</returns>
    public abstract string GetDescription();

    /// <inheritdoc/>
    public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);

    /// <inheritdoc/>
    public abstract void Read(XElement data);

    /// <inheritdoc/>
    public abstract XElement Save(string name);

    /// <inheritdoc/>
    public abstract JiraCommandBase Clone(JiraCommandAction action);

    /// <summary>
    /// Protected constructor ensures that a parent action is passed on.
    /// </summary>
    /// <param name="action">The action.</param>
    protected JiraCommandBase(JiraCommandAction action)
    {
      this.SetAction(action);
    }

    public JiraCommandAction Action => _action;

    private void SetAction(JiraCommandAction a)
    {
      _action = a;
    }

    /// <inheritdoc/>
    public MetaDataset? FirstInput => Action?.FirstInput;

    /// <inheritdoc/>
    public virtual void CollectParameterNames(List<string> refParameterNames) { }

    /// <inheritdoc/>
    public virtual void CollectColumnNames(List<string> refColumnNames) { }

    /// <inheritdoc/>
    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters) { }

    /// <summary>
    /// This explicit implementation exposes the same action through IActionCommand typed as
    /// ActionBase.
    /// </summary>
    ActionBase IActionCommand.Action => Action;
  }
}
