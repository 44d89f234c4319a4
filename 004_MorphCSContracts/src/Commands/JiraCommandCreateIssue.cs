/*
 * Holds the settings of a Jira create-issue step: project key, summary, issue type and status as
 * typified text values, plus a free description and its format. Read restores these values and
 * Save writes them in the same XML layout, while Clone copies them. GenerateDocumentation turns
 * them into readable text that also documents the action's Jira data connector. Validation
 * requires the project key, summary and issue type, and this command reports no parameter or
 * column names.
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
  /// Jira command 'CreateIssue'.
  /// </summary>
  [HelpTopic("jiracommand-createissue")]
  [ActionCapability(ActionCapability.CreateIssue)]
  public partial class JiraCommandCreateIssue : JiraCommandBase
  {
     /// <summary>
    /// Constructor ensures that a parent action is passed on.
    /// </summary>
    public JiraCommandCreateIssue(JiraCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// How do you want to type your project key?
    /// </summary>
    public TypifiedText ProjectKey { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// How do you want to type your summary?
    /// </summary>
    public TypifiedText Summary { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// How do you want to describe your issue type?
    /// </summary>
    public TypifiedText IssueType { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// How do you want to describe your status?
    /// </summary>
    public TypifiedText Status { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Format of Description. It defaults to plain text and is saved as the DescriptionType
    /// attribute.
    /// </summary>
    public JiraCreateIssueDescriptionType DescriptionType { get; set; } = JiraCreateIssueDescriptionType.PlainText;

    /// <summary>
    /// Free description text, kept as a plain string rather than a typified value, and stored in
    /// the NoteValue child element.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <inheritdoc/>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // Each required field is validated against the parameters passed in and the action's first
      // input; Status and Description are not checked.
      ProjectKey.ValidateProperties(res, "ProjectKey", true, parameters, FirstInput);
      Summary.ValidateProperties(res, "Summary", true, parameters, FirstInput);
      IssueType.ValidateProperties(res, "IssueType", true, parameters, FirstInput);
    }

    /// <inheritdoc/>
    public override string GetDescription()
    {
      return "Create Issue";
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
      // Each typified value reads its own child element, using the names Save writes.
      ProjectKey.Read(data.Element("ProjectKey"));
      Summary.Read(data.Element("Summary"));
      IssueType.Read(data.Element("IssueType"));
      Status.Read(data.Element("Status"));
      // The description comes from the NoteValue element and falls back to an empty string when
      // that element is missing.
      Description = data.GetXElementValue("NoteValue", string.Empty);
      // A missing DescriptionType attribute falls back to plain text, the same as the property
      // initializer.
      DescriptionType = data.GetXAttributeEnumValue("DescriptionType", JiraCreateIssueDescriptionType.PlainText);
    }

    /// <inheritdoc/>
    public override XElement Save(string name)
    {
      // The child elements are written in a different order from Read, which does not matter
      // because Read looks each element up by name.
      XElement result = new XElement(name, ProjectKey.Save("ProjectKey"), Summary.Save("Summary"), Status.Save("Status"), IssueType.Save("IssueType"), XmlUtil.CreateAttribute("DescriptionType", DescriptionType));
      // The description goes through AddCDataElementIfNotEmpty under the name NoteValue, which is
      // the element Read looks for.
      XmlUtil.AddCDataElementIfNotEmpty(result, "NoteValue", Description);
      return result;
    }

    /// <inheritdoc/>
    public override JiraCommandBase Clone(JiraCommandAction action)
    {
      // Typified values are cloned so the copy is independent, while the description string and
      // the enum are assigned directly.
      return new JiraCommandCreateIssue(action) {Description = Description, DescriptionType = DescriptionType, Status = Status.Clone(), IssueType = IssueType.Clone(), ProjectKey = ProjectKey.Clone(), Summary = Summary.Clone()};
    }

    /// <inheritdoc/>
    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
      // The text is built in order: the project key, then the data connector text from the
      // action's definition, then a backtick-delimited section with the summary and issue type.
      step.Description.AddText($"Create Issue on `{ProjectKey.ToString(irregularFieldValueFormat, nullFieldValueFormat)}` ");
      Action.DataConnectorDefinition.GenerateDocumentation<JiraDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
      step.Description.AddText("`");
      step.Description.AddText($"Summary: `{Summary.ToString(irregularFieldValueFormat, nullFieldValueFormat)}` Issue Type: `{IssueType.ToString(irregularFieldValueFormat, nullFieldValueFormat)}");
      // The description clause is written only when some description text was entered.
      if (!string.IsNullOrEmpty(Description))
      {
        step.Description.AddText($" with Description: {Description}{irregularFieldValueFormat}");
      }
      // Closes the backtick section opened before the summary.
      step.Description.AddText("`");
    }
  }
}
