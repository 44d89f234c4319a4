/*
 * Describes a rule action that computes one working column from a list of if/then rules, plus a
 * fallback for rows that match no rule. Validation, parameter and column collection, the
 * description text, XML read/save, cloning and documentation all work from the same four members:
 * working column, no-match option, default value and rules. The default value is used only when
 * NoMatchOption is UseDefault, and it is validated, collected, read and saved only in that case.
 * The constructor passes 1, 1 to the base and gives the working column a reference to this action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions;


/// <summary>
/// A Rule action is the basic calculation unit in Morph.
/// It can consist of one or more rules/conditions for calculating a new column or updating an existing one.
/// A rule has an if condition and a then formula.
/// Example: if x < 1 then y = 10 abs(x)
/// </summary>
[DisplayName("Rule")]
[HelpTopic("rule")]
[MiniHelp("Multiple nested if/then/else conditions used to calculate a column.")]
[ActionCategory("Transform", "Basic")]
[ActionCapability(ActionCapability.AddColumn)]
[ActionCapability(ActionCapability.ModifyColumn)]
[ActionCapability(ActionCapability.Formula)]
[ActionCapability(ActionCapability.IfThen)]
public class RuleAction : ActionBase
{
  #region Private fields

  private AddReplaceColumn _addReplaceColumn;
  /// <summary>
  /// A newly constructed action starts with MakeEmpty, but ReadOverride falls back to KeepOriginal
  /// when the XML has no option attribute, so the two defaults differ.
  /// </summary>
  private NoMatchOption _noMatchOption = NoMatchOption.MakeEmpty;
  private TypifiedExpression _defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
  /// <summary>
  /// A new action starts with one blank rule rather than an empty collection.
  /// </summary>
  private RuleCollection _rules = new RuleCollection(new[] { new Rule() });
  
  #endregion Private fields

  #region Constructor

  /// <summary>
  /// Creates a new RuleAction instance.
  /// </summary>
  public RuleAction() : base(1, 1)
  {
    // The working column object is created with this action as its argument, so each RuleAction
    // has its own instance.
    AddReplaceColumn = new AddReplaceColumn(this);
  }

  #endregion Constructor

  #region Public properties

  /// <summary>
  /// Information on the working column (either an existing or a new column).
  /// </summary>
  public AddReplaceColumn AddReplaceColumn
  {
    get => _addReplaceColumn;
    set => _addReplaceColumn = value;
  }

  /// <summary>
  /// Defines how to handle data cases which don't have a rule that matches (if condition false for all rules in the rule collection).
  /// </summary>
  public NoMatchOption NoMatchOption
  {
    get => _noMatchOption;
    set => _noMatchOption = value;
  }

  /// <summary>
  /// A default value to use for the working column for data rows which doesn't match any rule.
  /// </summary>
  public TypifiedExpression DefaultValue
  {
    get => _defaultValue;
    set => _defaultValue = value;
  }

  /// <summary>
  /// A collection of rules describing which formula to use when a condition matches a data case.
  /// </summary>
  public RuleCollection Rules
  {
    get => _rules;
    set => _rules = value;
  }
  
  #endregion Public properties
  
  #region Overriden methods

  protected override void ValidatePropertiesOverride(ErrorCollection res)
  {
    // The working column is checked against FirstInput under the working-column section heading.
    AddReplaceColumn.ValidateProperties(res, FirstInput, RuleActionStrings.SectionWorkingColumn);

    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      DefaultValue.ValidateProperties(res, RuleActionStrings.SectionDefaultValue, true);
    }
    else if (NoMatchOption == NoMatchOption.KeepOriginal && AddReplaceColumn.IsNewColumn)
    {
      // Keeping the original value is rejected for a new column, since a new column has no prior
      // value to keep.
      res.Add(RuleActionStrings.ErrorCannotUseKeepOriginalAndNewColumn);
    }
    
    Rules.ValidateProperties(res, RuleActionStrings.SectionRules);
  }

  public override void CollectParameterNames()
  {
    Rules.CollectParameterNames(RefParameterNames);

    // When another option is chosen, an inactive default value contributes no parameter names.
    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      DefaultValue.CollectParameterNames(RefParameterNames);
    }
  }

  public override void CollectColumnNames()
  {
    // The working column name is collected alongside the columns that the rules reference.
    CollectColumnNames(AddReplaceColumn.ColumnName);
    Rules.CollectColumnNames(RefColumnNames);
    
    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      DefaultValue.CollectColumnNames(RefColumnNames);
    }
  }

  public override string Description
  {
    get
    {
      if (ArePropertiesValid)
      {
        // A rule counts as empty when its Then text is null, empty or whitespace only.
        List<Rule> nonEmptyThenRules = Rules.Where(rule => !string.IsNullOrWhiteSpace(rule.Then.Value)).ToList();
        int emptyThenRulesCount = Rules.Count - nonEmptyThenRules.Count;
        // Example with three rules whose Then values are "1", "", "2": two are non-empty and one
        // is empty. The else branch appends both formatted values, then ". Then 1", and because 1
        // equals Rules.Count - 2 it appends " rules updates nothing."
        string res = $"Create or update {ContractsUtil.ColumnName(AddReplaceColumn.ColumnName)} using {Rules.Count}";

        if (Rules.Count == 1)
        {
          res += " rules. Then ";

          if (emptyThenRulesCount > 0)
          {
            res += "keep original value.";
          }
          else
          {
            res += ContractsUtil.FormatValue(nonEmptyThenRules[0].Then.Value);
          }
        }
        else
        {
          res += " rules. First ";
          
          // With no non-empty Then at all, only the count of empty rules is reported.
          if (nonEmptyThenRules.Count == 0)
          {
            // All rules has empty then.
            res += $"{emptyThenRulesCount} rules updates nothing.";
          }
          else if (nonEmptyThenRules.Count == 1)
          {
            // Only 1 rule has a non-empty then.
            res += ContractsUtil.FormatValue(nonEmptyThenRules[0].Then.Value);

            if (emptyThenRulesCount > 0)
            {
              res += $", the other {emptyThenRulesCount} rules updates nothing.";
            }
          }
          else
          {
            // We have at least 2 rules with non-empty then.
            res += ContractsUtil.FormatValue(nonEmptyThenRules[0].Then.Value) + " and " + ContractsUtil.FormatValue(nonEmptyThenRules[1].Then.Value);

            if (Rules.Count > 2)
            {
              res += $". Then {Rules.Count - 2}";
              if (emptyThenRulesCount == Rules.Count - 2)
              {
                res += " rules updates nothing.";
              }
              else
              {
                res += " more rules, if T-then is empty the original value is kept.";
              }
            }
          }
        }

        return res;
      }

      // No description is produced while the properties are invalid.
      return null;
    }
  }
  
  public override void ReadOverride(XElement data)
  {
    AddReplaceColumn.Read(data.Element(ActionXmlNames.AddReplaceColumn));    
    // The enum attribute defaults to KeepOriginal when it is absent.
    NoMatchOption = XmlUtil.GetXAttributeEnumValue<NoMatchOption>(data, ActionXmlNames.NoMatchOption, NoMatchOption.KeepOriginal);
    
    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      // Under other options DefaultValue is not read and keeps whatever it already held on this
      // instance.
      DefaultValue.Read(data.Element(ActionXmlNames.DefaultValue));
    }

    // The read order is working column, option, default value, then rules, which matches the order
    // Save writes them.
    Rules.Read(data.Element(ActionXmlNames.Rules));
  }

  public override XElement Save(string name)
  {
    // The base creates the element, and this action's members are appended to it.
    XElement res = base.Save(name);

    res.Add(AddReplaceColumn.Save(ActionXmlNames.AddReplaceColumn));
    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.NoMatchOption, NoMatchOption));
    
    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      // A default value set while another option is active is not written out.
      res.Add(DefaultValue.Save(ActionXmlNames.DefaultValue));
    }
    
    res.Add(Rules.Save(ActionXmlNames.Rules));
    
    return res;
  }
  
  public override ActionBase Clone()
  {
    // After the base copy, each member is replaced with the result of its own Clone() call instead
    // of sharing the original references.
    RuleAction a = base.Clone<RuleAction>();
    
    a.AddReplaceColumn = AddReplaceColumn.Clone();
    a.NoMatchOption = NoMatchOption;
    a.DefaultValue = DefaultValue.Clone();
    a.Rules = Rules.Clone();
    
    return a;
  }

  public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
  {
    step.Description.AddText(AddReplaceColumn.IsNewColumn ? "Create" : "Update", null);
    step.Description.AddText(" column " + ContractsUtil.ColumnName(AddReplaceColumn.ColumnName) + ".", null);

    Documentation.Table table = new Documentation.Table(3);
    table.AddRow("Rule", "If (true)", "Then");

    // Rules are numbered from 1 because the counter is pre-incremented when each row is added.
    int i = 0;
    foreach (Rule rule in Rules)
    {
      // Then is rendered as a constant only when its type is Constant; If is always passed false.
      table.AddRow(new Paragraph((++i).ToString()),
                   new Paragraph(new ExpressionText(rule.If, false)),
                   new Paragraph(new ExpressionText(rule.Then.Value, rule.Then.Type == TypifiedExpressionType.Constant)));
    }

    step.Items.Add(table);

    string text = "If there are data that not matches any rule then ";
    if (NoMatchOption == NoMatchOption.KeepOriginal)
    {
      text += "keep the original value.";
    }
    else if (NoMatchOption == NoMatchOption.MakeEmpty)
    {
      text += "make the value empty.";
    }
    else
    {
      // This branch covers UseDefault and any value other than KeepOriginal or MakeEmpty.
      text += "use the value:";
    }

    step.Items.Add(new Paragraph(text));
    
    if (NoMatchOption == NoMatchOption.UseDefault)
    {
      // The default expression becomes its own paragraph after the "use the value:" text.
      step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
    }
  }
  
  #endregion Overriden methods
}
