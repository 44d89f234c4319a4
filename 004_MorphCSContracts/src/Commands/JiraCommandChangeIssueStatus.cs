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
  /// Jira command 'ChangeIssueStatus'.
  /// </summary>
  [HelpTopic("jiracommand-changeissuestatus")]
  [ActionCapability(ActionCapability.ChangeIssueStatus)]
  public partial class JiraCommandChangeIssueStatus : JiraCommandBase
  {
     /// <summary>
    /// Constructor ensures that a parent action is passed on.
    /// </summary>
    public JiraCommandChangeIssueStatus(JiraCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// How do you want to type your Jira issue key or id?
    /// </summary>
    public TypifiedText IssueKeyOrId { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// How do you want to type your new Jira issue status name?
    /// </summary>
    public TypifiedText NewStatusName { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// How do you want to type your new Jira issue status id?
    /// </summary>
    public TypifiedText NewStatusId { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Do you want to use the new status 'name' rather than the existing status 'id'?
    /// </summary>
    public bool UseStatusNameInsteadOfId { get; set; } = true;

    /// <inheritdoc/>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // The issue key or id is always required, whichever way the new status is given.
      IssueKeyOrId.ValidateProperties(res, "IssueKey", true, parameters, FirstInput);
      // Only the status form chosen by the flag is validated, so the other field may stay empty.
      if (UseStatusNameInsteadOfId)
      {
        NewStatusName.ValidateProperties(res, "NewName", true, parameters, FirstInput);
      }
      else
      {
        NewStatusId.ValidateProperties(res, "NewStatusId", true, parameters, FirstInput);
      }
    }

    /// <inheritdoc/>
    public override string GetDescription()
    {
      return "Change Issue Status";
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
      NewStatusName.Read(data.Element("NewStatusName"));
      NewStatusId.Read(data.Element("NewStatusId"));
      // A missing attribute reads as false, which selects the status id, while a new instance
      // defaults to the status name.
      UseStatusNameInsteadOfId = data.GetXAttributeBoolValue("UseStatusNameInsteadOfId", false);
    }

    /// <inheritdoc/>
    public override XElement Save(string name)
    {
      // Both the name and the id are saved whatever the flag is, so switching the flag later keeps
      // the other value.
      return new XElement(name, IssueKeyOrId.Save("IssueKeyOrId"), NewStatusName.Save("NewStatusName"),
        NewStatusId.Save("NewStatusId"),
        XmlUtil.CreateAttribute("UseStatusNameInsteadOfId", UseStatusNameInsteadOfId));
    }

    /// <inheritdoc/>
    public override JiraCommandBase Clone(JiraCommandAction action)
    {
      // The TypifiedText values are cloned so that the copy and the original can be edited
      // independently.
      return new JiraCommandChangeIssueStatus(action) {IssueKeyOrId = IssueKeyOrId.Clone(), NewStatusName = NewStatusName.Clone(), NewStatusId = NewStatusId.Clone(), UseStatusNameInsteadOfId = UseStatusNameInsteadOfId};
    }

    /// <inheritdoc/>
    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
      step.Description.AddText($"Change Issue Status using key `{IssueKeyOrId.ToString(irregularFieldValueFormat, nullFieldValueFormat)}` on ");
      Action.DataConnectorDefinition.GenerateDocumentation<JiraDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
      step.Description.AddText("`");
      // The documentation shows only the status value that the flag selects.
      step.Description.AddText(UseStatusNameInsteadOfId ? NewStatusName.ToString(irregularFieldValueFormat, nullFieldValueFormat) : NewStatusId.ToString(irregularFieldValueFormat, nullFieldValueFormat));
      step.Description.AddText("`");
    }
  }
}
