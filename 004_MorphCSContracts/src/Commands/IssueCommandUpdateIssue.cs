using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Step = Morph.CSContracts.Documentation.Step;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Issue command 'UpdateIssue'.
  /// </summary>
  [HelpTopic("boardissuecommand-updateissue")]
  [ActionCapability(ActionCapability.UpdateIssue)]
  public class IssueCommandUpdateIssue : IssueCommandBase
  {

    /// <summary>
    /// Constructor ensures that a parent action is passed on.
    /// </summary>
    public IssueCommandUpdateIssue(IssueCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// The key of the issue.
    /// </summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// How do you want to type your new issue type?
    /// </summary>
    public TypifiedNamedValue IssueType { get; set; } = new TypifiedNamedValue();


    /// <summary>
    /// How do you want to type your new issue state?
    /// </summary>
    public TypifiedNamedValue IssueState { get; set; } = new TypifiedNamedValue();

    /// <summary>
    /// How do you want to type your new issue subject?
    /// </summary>
    public TypifiedText Subject { get; set; } = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// What is your new issue description?
    /// </summary>
    public string IssueDescription { get; set; } = string.Empty;

    /// <summary>
    /// Do you want to add row below description?
    /// </summary>
    public bool AddFirstRowBelowDescription { get; set; } = false;

    /// <summary>
    /// Do you want to apply a due date to the issue?
    /// </summary>
    public bool UseDueDate { get; set; } = false;

    /// <summary>
    /// The due date you want to apply to the issue.
    /// </summary>
    public TypifiedDate DueDate { get; set; } = new TypifiedDate(TypifiedDateType.Date);

    /// <summary>
    /// Who to assign the issue to [optional]?
    /// </summary>
    public ServerUserDefinition Assignee { get; set; } = ServerUserDefinition.None;

    /// <summary>
    /// Any attachment(s) to update the issue (these files must not be password protected)...
    /// </summary>
    public IssueAttachmentDefinitionCollection Attachments { get; set; } = new IssueAttachmentDefinitionCollection();

    /// <inheritdoc/>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      IssueType.ValidateProperties(res, "IssueType", Action.Module.Parameters, FirstInput);
      IssueState.ValidateProperties(res, "IssueState", Action.Module.Parameters, FirstInput);
      Assignee?.ValidateProperties(res, "ServerUser", Action.Module.Parameters, FirstInput);
      Subject.ValidateProperties(res, "Subject", true, Action.Module.Parameters, FirstInput);

      // A due date is required only when UseDueDate is set. Otherwise DueDate is not checked.
      if (this.UseDueDate && !this.DueDate.HasValue)
      {
        res.Add("You must specify a valid date for the due date");
      }
      Attachments.ValidateProperties(res, Action.Module.Parameters, FirstInput);
    }

    /// <inheritdoc/>
    public override string GetDescription()
    {
      return "Update Issue";
    }

    /// <inheritdoc/>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      IssueType.CollectParameterNames(refParameterNames);
      IssueState.CollectParameterNames(refParameterNames);
      Assignee.CollectParameterNames(refParameterNames);
      Subject.CollectParameterNames(refParameterNames);
      // DueDate adds parameter names only while UseDueDate is on, so a date kept from an earlier
      // setting brings in no dependencies.
      if (this.UseDueDate == true)
      {
        DueDate.CollectParameterNames(refParameterNames);
      }
      Attachments.CollectParameterNames(refParameterNames);
    }

    /// <inheritdoc/>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      IssueType.CollectColumnNames(refColumnNames);
      IssueState.CollectColumnNames(refColumnNames);
      Assignee.CollectColumnNames(refColumnNames);
      Subject.CollectColumnNames(refColumnNames);
      // DueDate adds column names under the same UseDueDate condition as for parameter names.
      if (this.UseDueDate == true)
      {
        DueDate.CollectColumnNames(refColumnNames);
      }
      Attachments.CollectColumnNames(refColumnNames);
    }

    /// <inheritdoc/>
    public override void Read(XElement data)
    {
      this.Slug = data.GetXAttributeValue("Slug", true, false);
      this.IssueType.Read(data.Element("IssueType"));
      this.IssueState.Read(data.Element("IssueState"));
      this.Subject.Read(data.Element("Subject"));
      // An absent ServerUser element means no assignee and maps to ServerUserDefinition.None, not
      // to an empty definition.
      if(data.Element("ServerUser") != null)
      {
        this.Assignee = new ServerUserDefinition();
        this.Assignee.Read(data.Element("ServerUser"));
      }
      else
      {
        this.Assignee = ServerUserDefinition.None;
      }
      this.IssueDescription = data.GetXAttributeValue("IssueDescription", true, false);
      this.AddFirstRowBelowDescription = data.GetXAttributeBoolValue("AddFirstRowBelowDescription", false);
      this.UseDueDate = data.GetXAttributeBoolValue("UseDueDate", false);
      // The DueDate element is read only when UseDueDate is set. Otherwise DueDate keeps its
      // current value, which is the default on a new instance.
      if (this.UseDueDate == true)
      {
        this.DueDate.Read(data.Element("DueDate"));
      }
      this.Attachments.Read(data.Element("Attachments"));
    }

    /// <inheritdoc/>
    public override XElement Save(string name)
    {
      XElement result = new XElement(name, XmlUtil.CreateAttribute("Slug", this.Slug),
        this.IssueType.Save("IssueType"), this.IssueState.Save("IssueState"), this.Subject.Save("Subject"),
        XmlUtil.CreateAttribute("IssueDescription", this.IssueDescription), XmlUtil.CreateAttribute("AddFirstRowBelowDescription", this.AddFirstRowBelowDescription),
        XmlUtil.CreateAttribute("UseDueDate", this.UseDueDate));

      result.Add(this.Assignee.Save("ServerUser"));
      // DueDate is written only when the flag is on and a date is present, and Read ignores the
      // element when the flag is off.
      if(this.UseDueDate == true && this.DueDate.HasValue)
      {
        result.Add(this.DueDate.Save("DueDate"));
      }
      result.Add(this.Attachments.Save("Attachments"));
      return result;
    }

    /// <inheritdoc/>
    public override IssueCommandBase Clone(IssueCommandAction action)
    {
      // Typified values, the assignee and the attachments are cloned so that the copy does not
      // share them with this command.
      return new IssueCommandUpdateIssue(action)
      {
        Slug = this.Slug,
        IssueType = this.IssueType.Clone(),
        IssueState = this.IssueState.Clone(),
        Assignee = this.Assignee.Clone(),
        Subject = this.Subject.Clone(),
        IssueDescription = this.IssueDescription,
        AddFirstRowBelowDescription = this.AddFirstRowBelowDescription,
        UseDueDate = this.UseDueDate,
        DueDate = this.DueDate.Clone(),
        Attachments = this.Attachments.Clone()
      };
    }

    /// <inheritdoc/>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      step.Description.AddText("Update Issue");
    }

    /// <summary>
    /// Get the Issue Description text from the input data (as DatalstData uses name/value parameters and a description with table data).
    /// </summary>
    /// <param name="parameters">The parameter collection.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The issue description with over table data appended to the end.</returns>
    /// <exception cref="ArgumentNullException">If the input data is not valid.</exception>
    public string GetIssueDescription(ParameterCollection parameters, CancellationToken token)
    {
      // The first input must carry a dataset, even when AddFirstRowBelowDescription is off.
      Dataset? dataset = FirstInput.Dataset;
      if (dataset is null)
      {
        throw new ArgumentNullException(nameof(dataset), "The dataset is not valid.");
      }

      // first_column_name1=first_column_value1
      // first_column_name2=first_column_value2
      string s = parameters.InsertInText(IssueDescription);
      // The substituted text is returned unchanged when the flag is off or the dataset has no
      // fields.
      if (!AddFirstRowBelowDescription || dataset.Width == 0)
      {
        return s;
      }

      // The capacity is an estimate of 64 characters per field. For example, a 100-character
      // description with 5 fields reserves 420 characters.
      StringBuilder sb = new StringBuilder(s.Length + dataset.Width * 64);
      sb.Append(s);
      // The separating newline is added only when the description has visible text, so a blank
      // description does not start with an empty line.
      if (!string.IsNullOrWhiteSpace(s))
      {
        sb.AppendLine();
      }

      // Only row 0 is used. With fields but no rows, each line is written as "Name=" with an empty
      // value.
      bool hasRows = dataset.Length > 0;
      foreach (Field field in dataset.Fields)
      {
        // Cancellation is checked once per field, because wide datasets make this loop long.
        token.ThrowIfCancellationRequested();
        sb.Append(field.Name);
        sb.Append("=");
        if (hasRows)
        {
          sb.Append(field.Column!.GetItem(0).Content);
        }

        sb.AppendLine();
      }

      return sb.ToString();
    }
  }
}
