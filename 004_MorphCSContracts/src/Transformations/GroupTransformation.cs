/*
 * Defines a one-input, one-output action that writes a group value into a new or replaced column
 * for rows whose lookup column matches a set of cell values. AddReplaceColumn holds the target
 * column, GroupValue the constant or expression that is written, LookupColumnName the column being
 * checked, and Values the set to match. GroupAllButSelected is stored and only changes the
 * punctuation of the documentation. Validation requires a target column and a lookup column. All
 * settings round-trip through XML, and the description names at most two values and counts the
 * rest.
 */
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Collections;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("group")]
  [ActionCategory("Transform", "Advanced")]
  [MiniHelp("Assign a group name (or flag) to selected column values.")]
  [DisplayName("Group")]
  public class GroupTransformation : ActionBase
  {
    public GroupTransformation()
      : base(1, 1)
    {
      // Created with a reference to this action; validation later checks it against FirstInput,
      // using the word "into".
      this.AddReplaceColumn = new AddReplaceColumn(this);
    }

    AddReplaceColumn m_addReplaceColumn;
    public AddReplaceColumn AddReplaceColumn
    {
      get => m_addReplaceColumn;
      set => m_addReplaceColumn = value;
    }

    /// <summary>
    /// Starts as a constant expression; the description and documentation print its Value only
    /// while it stays constant.
    /// </summary>
    TypifiedExpression m_groupValue = new TypifiedExpression(TypifiedExpressionType.Constant);
    public TypifiedExpression GroupValue
    {
      get => m_groupValue;
      set => m_groupValue = value;
    }

    string m_lookupColName = string.Empty;
    public string LookupColumnName
    {
      get => m_lookupColName;
      set => m_lookupColName = value;
    }

    bool m_groupAllButSelected;
    public bool GroupAllButSelected
    {
      get => m_groupAllButSelected;
      set => m_groupAllButSelected = value;
    }

    CellSet m_cellValues = new CellSet();
    public CellSet Values
    {
      get => m_cellValues;
      set => m_cellValues = value;
    }

    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      this.AddReplaceColumn.ValidateProperties(res, this.FirstInput, "into");
      ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "Lookup column");
    }

    public override string Description
    { get
      {
        if (ArePropertiesValid)
        {
          var desc = "Create group for ";
          // Example: values A, B, C, D give "Create group for A perhaps B and 2 other values". A
          // single value gives just that value, and an empty set gives "undefined values".
          if (Values.Count == 0)
            desc += "undefined values";
          else
          {
            desc += ContractsUtil.CellValue(Values.First());
            if (Values.Count > 1)
              desc += " perhaps " + ContractsUtil.CellValue(Values.ElementAt(1));
            if (Values.Count > 2)
              desc += " and " + (Values.Count - 2).ToString()
                + " other values";
          }
          // A constant group value is shown as is; any other expression type is summarized as
          // "different values".
          desc += " when matching rows with " + (GroupValue.Type == TypifiedExpressionType.Constant
            ? GroupValue.Value
            : "different values");
          return desc;
        }

        return null;
      } }

    public override void CollectParameterNames()
    {
      GroupValue.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
      // Both the lookup column and the target column are reported, followed by any columns that
      // GroupValue refers to.
      CollectColumnNames(new string[]{LookupColumnName, this.AddReplaceColumn.ColumnName});
      GroupValue.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data)
    {
      this.AddReplaceColumn.Read(data.Element(XName.Get("AddReplaceColumn")));
      // The XML element is named GroupExpression rather than GroupValue; Save writes it under the
      // same name.
      GroupValue.Read(data.Element(XName.Get("GroupExpression")));
      LookupColumnName = XmlUtil.GetXAttributeValue(data, "LookupColumnName", true, false);
      GroupAllButSelected = XmlUtil.GetXAttributeBoolValue(data, "GroupAllButSelected", false);
      Values.Read(data.Element(XName.Get("Values")));
    }

    public override XElement Save(string name)
    {
      var x = base.Save(name);
      x.Add(this.AddReplaceColumn.Save("AddReplaceColumn"));
      x.Add(GroupValue.Save("GroupExpression"));
      // The attribute is left out when the name is empty.
      XmlUtil.AddStringAttributeIfNotEmpty(x, "LookupColumnName", LookupColumnName, false);
      x.Add(new XAttribute("GroupAllButSelected", GroupAllButSelected));
      x.Add(Values.Save("Values"));
      return x;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      step.Description.AddText(this.AddReplaceColumn.IsNewColumn ? "Add" : "Replace existing");
      step.Description.AddColumnName(this.AddReplaceColumn.ColumnName);
      step.Description.AddText("values with ");
      step.Description.AddText(GroupValue.Type ==
        TypifiedExpressionType.Constant ? GroupValue.Value : "unique group identifiers");
      step.Description.AddText(" if column value matches any of specified values in ");
      step.Description.AddColumnName(LookupColumnName);
      // GroupAllButSelected only changes the punctuation before the value list: a comma instead of
      // a period.
      step.Description.AddText(GroupAllButSelected ? "," : ".");
      step.Description.AddText(" where values are: ");
      step.Items.Add(new List(ListType.Unordered,
        Values.Select(c => ContractsUtil.CellValue(c))));
      // The group identifier paragraph is added only for a constant value; other types were
      // already worded as unique group identifiers above.
      if (GroupValue.Type == TypifiedExpressionType.Constant)
        step.Items.Add(new Paragraph(
          new Text(" where group or flag identifier is: "),
          new ExpressionText(GroupValue.Value)
        ));
    }
  }
}
