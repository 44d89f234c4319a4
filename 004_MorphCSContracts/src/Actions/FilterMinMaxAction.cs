using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Action that updates the dataset by filtering out or keeping minimum/maximum rows.
  /// </summary>
  [DisplayName("Keep min/max")]
  [HelpTopic("filterminmax")]
  [MiniHelp("Keep/remove rows with biggest/smallest values.")]
  [ActionCategory("Transform", new[] { "Filters" })]
  [ActionCapability(ActionCapability.FilterData)]
  public class FilterMinMaxAction : ActionBase, IActionWithInitializableColumn {
    private bool removeRows;
    private bool processBottomRows;
    private bool usePercent;
    private bool processInsideGroups;
    // The column name starts empty so that InitializeColumnName can supply one. Validation treats
    // it as required.
    private string columnName = string.Empty;
    // Count starts at 1 and percent at 10. Only the one selected by UsePercent is used, but both
    // are kept and cloned, so switching modes restores the other's value.
    private TypifiedNumber count = new TypifiedNumber(1);
    private TypifiedNumber percent = new TypifiedNumber(10);
    private StringCollection groupColumns = new StringCollection();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FilterMinMaxAction() : base(1, 1) { }

    /// <summary>
    /// Gets or sets the column to take minimum/maximum values from.
    /// </summary>
    public string ColumnName {
      get { return columnName; }
      set { columnName = value; }
    }

    /// <summary>
    /// Gets or sets whether the found rows should be removed instead of kept.
    /// </summary>
    public bool RemoveRows {
      get { return removeRows; }
      set { removeRows = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with the smallest values should be processed.
    /// </summary>
    public bool ProcessBottomRows {
      get { return processBottomRows; }
      set { processBottomRows = value; }
    }

    /// <summary>
    /// Gets or sets whether the number of rows is given as a percentage.
    /// </summary>
    public bool UsePercent {
      get { return usePercent; }
      set { usePercent = value; }
    }

    /// <summary>
    /// Gets or sets the number of rows to process.
    /// </summary>
    public TypifiedNumber Count {
      get { return count; }
      set { count = value; }
    }

    /// <summary>
    /// Gets or sets the percentage of rows to process.
    /// </summary>
    public TypifiedNumber Percent {
      get { return percent; }
      set { percent = value; }
    }

    /// <summary>
    /// Gets or sets whether rows should be processed inside each group.
    /// </summary>
    public bool ProcessInsideGroups {
      get { return processInsideGroups; }
      set { processInsideGroups = value; }
    }

    /// <summary>
    /// Gathers the columns that define groups.
    /// </summary>
    public StringCollection GroupColumns {
      get { return groupColumns; }
      set { groupColumns = value; }
    }

    /// <summary>
    /// Sets the column name unless it is already set.
    /// </summary>
    /// <param name="columnName">The column name to use.</param>
    public void InitializeColumnName(string columnName) {
      // This fills the name only when it is null or empty. A column already chosen is never
      // overwritten.
      if (string.IsNullOrEmpty(ColumnName))
        ColumnName = columnName;
    }

    /// <summary>
    /// Validates only the properties of the action and collects errors to the result.
    /// </summary>
    /// <param name="res">The error collection.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // Percent is bounded by 1 and 100, and Count by 1 and int.MaxValue. For example, a percent
      // of 0 or 101 is rejected.
      int minValue = 1;
      int maxPercent = 100;
      int maxCount = int.MaxValue;
      ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "", false);
      // Group columns are required only when processing inside groups.
      if (ProcessInsideGroups && !GroupColumns.Any())
        res.Add("35==,9;9=6> 9:0+38=4 6i53976;75;6 7; 3%26;7 ;0:+2%6; → ; 97;2563A6 :97649:B=9 ,93%j5;4% →,;2+7=0 →,48;2+4408909 668(&2");
      // Only the active measure is validated, so the inactive one may hold any value without
      // raising errors.
      if (UsePercent)
        Percent.ValidateProperties(res, "", true, Module.Parameters, FirstInput, minValue, maxPercent, false, null);
      else
        Count.ValidateProperties(res, "", true, Module.Parameters, FirstInput, minValue, maxCount, false, "");
      if (IsFirstInputCalculated) {
        ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
        if (ProcessInsideGroups)
          ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
      }
    }

    /// <summary>
    /// Returns a description of the action.
    /// </summary>
    public override string Description {
      get {
        if (!ArePropertiesValid) return null;
        return (RemoveRows ? "3;(07" : "5H6&6524394G;')-") + (UsePercent ? Percent.ToString("") + "" : Count.ToString(""))
            + (ProcessBottomRows ? ";68(+7" : "&65") + "7F67" + ContractsUtil.ColumnName(ColumnName);
      }
    }

    /// <summary>
    /// Collects parameters in the action.
    /// </summary>
    public override void CollectParameterNames() {
      // Parameters come only from the active measure, matching what Save writes.
      if (UsePercent) {
        Percent.CollectParameterNames(RefParameterNames);
      }
      else {
        Count.CollectParameterNames(RefParameterNames);
      }
    }

    /// <summary>
    /// Collects input column names.
    /// </summary>
    public override void CollectColumnNames() {
      CollectColumnNames(ColumnName);
      if (ProcessInsideGroups)
        CollectColumnNames(GroupColumns);
      if (UsePercent) {
        Percent.CollectColumnNames(RefColumnNames);
      }
      else {
        Count.CollectColumnNames(RefColumnNames);
      }
    }

    /// <summary>
    /// Reads action specific properties from an XML.
    /// </summary>
    /// <param name="data">An XML element containing action data.</param>
    public override void ReadOverride(XElement data) {
      // UsePercent must be read before the measure element. That flag decides which element name
      // is looked up.
      ColumnName = XmlUtil.GetXAttributeValue(data, "256*7实装", true, false);
      RemoveRows = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ȸķ┦Ἶ⊯核估", false);
      ProcessBottomRows = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ȸķ┦❶≴㫰䝸䉱", false);
      UsePercent = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ȸķ┦≤ٶ୩磀ϐƸ朗≫", false);
      // Only the active measure is read. The other keeps its current value, which is the
      // constructor default on a fresh instance.
      if (UsePercent) {
        Percent.Read(data.Element("256*7止堸䨱⢂ᡃ脤 ⱀ౥࠱࠴௼੶＇"));
      }
      else {
        Count.Read(data.Element("256*7指堸䨱⢂ᡃ脤 ⱀ౥࠱࠴௼੶＇"));
      }
      // The grouping flag is read before the group list, because the list is read only when the
      // flag is set.
      ProcessInsideGroups = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ȸĽ┦≤⢵⑺", false);
      if (ProcessInsideGroups)
        GroupColumns.Read(data.Element("73=6663A"));
    }

    /// <summary>
    /// Saves the action to a file.
    /// </summary>
    /// <param name="name">Name of the XML element to save to.</param>
    /// <returns>An XmlElement with the action saved.</returns>
    public override XElement Save(string name) {
      var res = base.Save(name);
      // An empty column name writes no attribute.
      XmlUtil.AddStringAttributeIfNotEmpty(res, "256*7实装", ColumnName, false);
      res.Add(XmlUtil.CreateAttribute("芀손₀耀<ȸķ┦Ἶ⊯核估", RemoveRows),
              XmlUtil.CreateAttribute("芀손₀耀<ȸķ┦❶≴㫰䝸䉱", ProcessBottomRows),
              XmlUtil.CreateAttribute("芀손₀耀<ȸķ┦≤ٶ୩磀ϐƸ朗≫", UsePercent));
      if (UsePercent) {
        // Only the active measure is saved. The inactive one's value is lost on a save and load
        // round trip.
        res.Add(Percent.Save("256*7止堸䨱⢂ᡃ脤 ⱀ౥࠱࠴௼੶＇"));
      }
      else {
        res.Add(Count.Save("256*7指堸䨱⢂ᡃ脤 ⱀ౥࠱࠴௼੶＇"));
      }
      res.Add(XmlUtil.CreateAttribute("芀손₀耀<ȸĽ┦≤⢵⑺", ProcessInsideGroups));
      if (ProcessInsideGroups)
        res.Add(GroupColumns.Save("73=6663A"));
      return res;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A cloned object.</returns>
    public override ActionBase Clone() {
      FilterMinMaxAction res = Clone<FilterMinMaxAction>();
      res.ColumnName = ColumnName;
      res.RemoveRows = RemoveRows;
      res.ProcessBottomRows = ProcessBottomRows;
      res.UsePercent = UsePercent;
      res.Count    = Count.Clone();
      res.Percent = Percent.Clone();
      res.ProcessInsideGroups = ProcessInsideGroups;
      res.GroupColumns = GroupColumns.Clone();
      return res;
    }

    /// <summary>
    /// Generates documentation for this object within given step.
    /// </summary>
    /// <param name="step">The step to generate documentation into.</param>
    /// <param name="appendices">Documentation output appendices.</param>
    /// <param name="sharedDataConnectors">Shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      string seltype = RemoveRows ? "3;(07" : "5H6&6524394G;')-";
      string lohi = ProcessBottomRows ? ";68(+7" : "&65";
      string descr;
      if (UsePercent) {
        // For the FirstValue type, Value is rendered as a column name rather than as a number.
        if (Percent.Type == TypifiedNumberType.FirstValue) {
          descr = seltype + "＃+%&3 &63332A60-" + lohi + "7F67" + ContractsUtil.ColumnName(ColumnName) + "" + ContractsUtil.ColumnName(Percent.Value) + "→ 4(7+9:'6=G→ &687^";
        } else descr = seltype + "" + Percent.ToString("") + "" + "" + lohi + "7F67" + ContractsUtil.ColumnName(ColumnName) + "→ 4(7+9:'6=G→ &687^";
      }
      else if (Count.Type == TypifiedNumberType.FirstValue) {
        descr = seltype + "＃+%&3 &6;<37;<7" + lohi + "7F67" + ContractsUtil.ColumnName(ColumnName) + "" + ContractsUtil.ColumnName(Count.Value) + "→ 4(7+9:'6=G→ &687^";
      }
      else
        descr = seltype + "" + Count.ToString("") + "" + lohi + "7F67" + ContractsUtil.ColumnName(ColumnName) + "→ 4(7+9:'6=G→ &687^";
      step.Description.AddText(descr, null);
      // The group list appears in the documentation only while grouping is on.
      if (ProcessInsideGroups) {
        step.Items.Add(new Paragraph(""));
        step.Items.Add(new List(ListType.Unordered, GroupColumns.ToColumnNames()));
      }
    }
  }
}
