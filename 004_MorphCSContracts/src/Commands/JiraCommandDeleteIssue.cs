/*
 * Holds the settings of a Jira delete-issue step: the issue key or id as a typified text value and
 * a flag for deleting sub-tasks. Read and Save keep the key in a child element and the flag in an
 * attribute, and Clone copies both. GenerateDocumentation writes a sentence naming the key and the
 * action's Jira data connector, and adds a sub-task clause when the flag is set. Only the key is
 * validated, and this command reports no parameter or column names.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Step = Morph.CSContracts.Documentation.Step;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Jira command 'DeleteIssue'.
  /// </summary>
  [HelpTopic("jiracommand-deleteissue")]
  [ActionCapability(ActionCapability.DeleteIssue)]
  public partial class JiraCommandDeleteIssue : JiraCommandBase
  {
     /// <summary>
    /// Constructor ensures that a parent action is passed on.
    /// </summary>
    public JiraCommandDeleteIssue(JiraCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// How do you want to type your Jira issue key or id (for deletion)?
    /// </summary>
    public TypifiedText IssueKeyOrId { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Delete any related sub-tasks
    /// </summary>
    public bool DeleteSubTasks { get; set; } = false;

    /// <inheritdoc/>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // The key is required, checked against the given parameters and the first input; the
      // sub-task flag needs no check.
      IssueKeyOrId.ValidateProperties(res, "IssueKey", true, parameters, FirstInput);
    }

    /// <inheritdoc/>
    public override string GetDescription()
    {
      return "Delete Issue";
    }

    /// <inheritdoc/>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
    }

    /// <inheritdoc/>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
    }

    /// <inheritdoc/>
    public override void Read(XElement data)
    {
      IssueKeyOrId.Read(data.Element("IssueKeyOrId"));
      // A missing attribute reads as false, the same as the property's default.
      DeleteSubTasks = data.GetXAttributeBoolValue("DeleteSubTasks", false);
    }

    /// <inheritdoc/>
    public override XElement Save(string name)
    {
      // The key is written as child element IssueKeyOrId and the flag as attribute DeleteSubTasks,
      // the names Read uses.
      return new XElement(name, IssueKeyOrId.Save("IssueKeyOrId"), XmlUtil.CreateAttribute("DeleteSubTasks", DeleteSubTasks));
    }

    /// <inheritdoc/>
    public override JiraCommandBase Clone(JiraCommandAction action)
    {
      // The key is cloned so edits to the copy leave this command unchanged.
      return new JiraCommandDeleteIssue(action) {IssueKeyOrId = IssueKeyOrId.Clone(), DeleteSubTasks = DeleteSubTasks};
    }

    /// <inheritdoc/>
    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
      step.Description.AddText($"Delete Issue using key `{IssueKeyOrId.ToString(irregularFieldValueFormat, nullFieldValueFormat)}` from ");
      // The action's data connector definition writes the connector text between the key and the
      // optional sub-task clause.
      Action.DataConnectorDefinition.GenerateDocumentation<JiraDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
      step.Description.AddText("`");
      // The sub-task clause is appended only when DeleteSubTasks is true.
      if (DeleteSubTasks)
      {
        step.Description.AddText(" and delete any sub-tasks");
      }
    }
  }
}
