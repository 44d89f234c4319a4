/*
 * Describes a list-issues step for an issue command action: a board value plus three flags that
 * choose active, snoozed and archived issues. The board's own methods handle its validation,
 * parameter and column name collection, XML reading and saving, and cloning. The flags are stored
 * as attributes of the saved element. GenerateDocumentation turns the flags into a short phrase
 * that follows the board name.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Step = Morph.CSContracts.Documentation.Step;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Issue command 'ListIssues'.
  /// </summary>
  [HelpTopic("boardissuecommand-listissues")]
  [ActionCapability(ActionCapability.ListIssues)]
  public class IssueCommandListIssues : IssueCommandBase
  {
    /// <summary>
    /// Constructor ensures that a parent action is passed on.
    /// </summary>
    public IssueCommandListIssues(IssueCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// Project for which the issue belongs to.
    /// </summary>
    public TypifiedNamedValue Board { get; set; } = new TypifiedNamedValue();

    /// <summary>
    /// Do we want all active issues to be returned (default true).
    /// </summary>
    public bool IncludeActive { get; set; } = true;

    /// <summary>
    /// Do we want all snoozed issues to be returned (default true).
    /// </summary>
    public bool IncludeSnoozed { get; set; } = true;

    /// <summary>
    /// Do we want all archived issues to be returned (default false).
    /// </summary>
    public bool IncludeArchived { get; set; } = false;

    /// <inheritdoc/>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // Only the board is checked, because the three flags need no validation. The check uses the
      // owning action's module parameters and the action's first input.
      Board.ValidateProperties(res, "Board", Action.Module.Parameters, FirstInput);
    }

    /// <inheritdoc/>
    public override string GetDescription()
    {
      // The board is rendered with the same two formats that GenerateDocumentation uses, so the
      // label and the documented text show the board the same way.
      return "List Issues from board `" + Board.ToString(irregularFieldValueFormat, nullFieldValueFormat);
    }

    /// <inheritdoc/>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      // Only the board can reference parameters, so it alone contributes names here.
      Board.CollectParameterNames(refParameterNames);
    }

    /// <inheritdoc/>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      // The same holds for columns: only the board can name any.
      Board.CollectColumnNames(refColumnNames);
    }

    /// <inheritdoc/>
    public override void Read(XElement data)
    {
      // The board is read from a child element and the flags from attributes, matching the layout
      // that Save writes.
      Board.Read(data.Element("Board"));
      // An absent attribute yields false, so an element without these attributes reads back with
      // every flag off, whatever the property initializers set.
      IncludeActive = data.GetXAttributeBoolValue("IncludeActive", false);
      IncludeSnoozed = data.GetXAttributeBoolValue("IncludeSnoozed", false);
      IncludeArchived = data.GetXAttributeBoolValue("IncludeArchived", false);
    }

    /// <inheritdoc/>
    public override XElement Save(string name)
    {
      XElement result = new XElement(name);
      // Board becomes a child element named Board and each flag an attribute of the same name,
      // which are the names Read looks up.
      result.Add(Board.Save("Board"), XmlUtil.CreateAttribute("IncludeActive", IncludeActive), XmlUtil.CreateAttribute("IncludeSnoozed", IncludeSnoozed), XmlUtil.CreateAttribute("IncludeArchived", IncludeArchived));
      return result;
    }

    /// <inheritdoc/>
    public override IssueCommandBase Clone(IssueCommandAction action)
    {
      // The board is cloned so the copy can be edited without changing this command, while the
      // flags are plain value copies.
      return new IssueCommandListIssues(action)
      {
        Board = Board.Clone(),
        IncludeActive = IncludeActive,
        IncludeSnoozed = IncludeSnoozed,
        IncludeArchived = IncludeArchived,
      };
    }

    /// <inheritdoc/>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // Collects the chosen issue kinds in the fixed order Active, Archived, Snoozed, which
      // differs from the order of the properties.
      List<string> list = new List<string>();
      if (IncludeActive)
      {
        list.Add("Active");
      }
      if (IncludeArchived)
      {
        list.Add("Archived");
      }
      if (IncludeSnoozed)
      {
        list.Add("Snoozed");
      }

      string s = string.Empty;
      // Joins the names into a phrase: one name stands alone, two are joined with an ampersand,
      // and three become a comma list. For example, the default flags give "Active & Snoozed" and
      // all three flags give "Active, Archived & Snoozed".
      if (list.Count == 1)
      {
        s = list[0];
      }

      if (list.Count == 2)
      {
        s = list[0] + " & " + list[1];
      }

      if (list.Count > 2)
      {
        s = $"{list[0]}, {list[1]} & {list[2]}";
      }

      step.Description.AddText("List Issues from board `" + Board.ToString(irregularFieldValueFormat, nullFieldValueFormat) + "` ");
      // With no flag set the list is empty and s stays empty, so no Include clause is written.
      if (!string.IsNullOrEmpty(s))
      {
        step.Description.AddText("(Include " + s + ")");
      }
    }
  }
}
