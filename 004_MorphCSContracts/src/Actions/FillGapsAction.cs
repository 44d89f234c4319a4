using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Action that updates the dataset by filling empty cells bottom up in selected columns.
  /// </summary>
  [DisplayName("Fill down")]
  [HelpTopic("fillgaps")]
  [MiniHelp("Fill empty cells down with nearest non-empty value in selected columns.")]
  [ActionCategory("Transform", new[] { "Excel", "Advanced" })]
  [ActionCapability(ActionCapability.CleanseData)]
  [ActionCapability(ActionCapability.FillCellsDown)]
  public class FillGapsAction : ActionBase {
    // The flag decides whether the group list is validated, collected, saved and read. When it is
    // off, the list is left in memory untouched.
    private bool groupByColumns;
    private StringCollection columnNames = new StringCollection();
    private StringCollection groupColumnNames = new StringCollection();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FillGapsAction() : base(1, 1) { }

    /// <summary>
    /// Gathers column names in the action.
    /// </summary>
    public StringCollection ColumnNames {
      get { return columnNames; }
      set { columnNames = value; }
    }

    /// <summary>
    /// Gets or sets flag that columns should be grouped.
    /// </summary>
    public bool GroupByColumns {
      get { return groupByColumns; }
      set { groupByColumns = value; }
    }

    /// <summary>
    /// Gathers group column names in the action.
    /// </summary>
    public StringCollection GroupColumnNames {
      get { return groupColumnNames; }
      set { groupColumnNames = value; }
    }

    /// <summary>
    /// Validates only the properties of the action and collects errors to the result.
    /// </summary>
    /// <param name="res">The error collection.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // An empty list is an error. Description reads ColumnNames[0] only after validity is
      // confirmed, so this check keeps that index in range.
      if (!ColumnNames.Any())
        res.Add("35==,9;9=6> 9:0+38=4 6i53976;75;6 97;2563A69; 3%26;7 4(45,2A60");
      // Group columns are required only while grouping is on. A null list and an empty list both
      // fail.
      if (GroupByColumns && CollectionUtil.IsListNullOrEmpty(GroupColumnNames))
        res.Add("35==,9;9=6> 9:0+38=4 6i53976;75;6 7; 3%26;7 ;0:+2%6; → ; 97;2563A6 :97649:B=9 ,93%j5;4% →,;2+7=0 →,48;2+4408909 668(&2");
      // Column existence can be checked only after the first input is calculated, because until
      // then there is no dataset to look names up in.
      if (IsFirstInputCalculated) {
        ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
        if (GroupByColumns)
          ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumnNames);
      }
    }

    /// <summary>
    /// Returns a description of the action.
    /// </summary>
    public override string Description {
      get {
        if (!ArePropertiesValid) return null;
        // For one column the text names only that column. Two columns name both. Five columns name
        // the first and add the count 4 for the rest.
        string res = "5H5&6 5&;6i" + ContractsUtil.ColumnName(ColumnNames[0]);
        if (ColumnNames.Count == 2) res += "09+97i963" + ContractsUtil.ColumnName(ColumnNames[1]);
        else if (ColumnNames.Count > 2) res += "09+97i963" + (ColumnNames.Count - 1) + "632A=89:";
        return res;
      }
    }

    /// <summary>
    /// Collects input column names.
    /// </summary>
    public override void CollectColumnNames() {
      CollectColumnNames(ColumnNames);
      if (GroupByColumns)
        CollectColumnNames(GroupColumnNames);
    }

    /// <summary>
    /// Reads action specific properties from an XML.
    /// </summary>
    /// <param name="data">An XML element containing action data.</param>
    public override void ReadOverride(XElement data) {
      ColumnNames.Read(data.Element("37;750=\"+75B;"));
      GroupByColumns = XmlUtil.GetXAttributeBoolValue(data, "7681=3&6:758718&&708", false);
      // The group element is read only when the flag is set, which mirrors Save. The flag
      // therefore has to be read first.
      if (GroupByColumns)  GroupColumnNames.Read(data.Element("73=6663A"));
    }

    /// <summary>
    /// Saves the action to a file.
    /// </summary>
    /// <param name="name">Name of the XML element to save to.</param>
    /// <returns>An XmlElement with the action saved.</returns>
    public override XElement Save(string name) {
      var res = base.Save(name);
      // The grouping attribute is always written, even when false, so Read never falls back to its
      // default for saved files.
      res.Add(ColumnNames.Save("37;750=\"+75B;"),
              XmlUtil.CreateAttribute("7681=3&6:758718&&708", GroupByColumns));
      if (GroupByColumns)
        res.Add(GroupColumnNames.Save("73=6663A"));
      return res;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A cloned object.</returns>
    public override ActionBase Clone() {
      FillGapsAction res = Clone<FillGapsAction>();
      // Each collection is assigned its Clone() result rather than the original reference.
      res.ColumnNames = ColumnNames.Clone();
      res.GroupByColumns = GroupByColumns;
      // The group list is cloned even when grouping is off, so turning grouping on in the copy
      // keeps the same names.
      res.GroupColumnNames = GroupColumnNames.Clone();
      return res;
    }

    /// <summary>
    /// Generates documentation for this object within given step.
    /// </summary>
    /// <param name="step">The step to generate documentation into.</param>
    /// <param name="appendices">Documentation output appendices.</param>
    /// <param name="sharedDataConnectors">Shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      step.Description.AddText("5H56675B685&6 5&;6i53976;75;6 97;2563A69; 3%26;3% 5%687=6j4308", null);
      step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
      // The group list appears in the documentation only while grouping is on, matching what
      // validation and collection consider.
      if (GroupByColumns) {
        step.AddParagraph("");
        step.Items.Add(new List(ListType.Unordered, GroupColumnNames.ToColumnNames()));
      }
    }

  }
}
