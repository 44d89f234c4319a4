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
  /// Action that updates the dataset by filtering out or keeping only particular data types.
  /// </summary>
  [DisplayName("Filter by type")]
  [HelpTopic("filterbytype")]
  [MiniHelp("Keep or remove only rows with values of particular data type (e.g. errors).")]
  [ActionCategory("Transform", new[] { "Filters" })]
  [ActionCapability(ActionCapability.FilterData)]
  public class FilterByTypeAction : ActionBase {
    // When false, rows matching the selected types are kept. When true, those rows are dropped.
    private bool removeSelectedValues;
    private bool filterText;
    private bool filterNumber;
    private bool filterBoolean;
    private bool filterError;
    private bool filterEmpty;
    // This defaults to true, so ColumnNames is ignored until it is turned off. Read uses the same
    // default when the attribute is absent.
    private bool filterAllColumns = true;
    private StringCollection columnNames = new StringCollection();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FilterByTypeAction() : base(1, 1) { }

    /// <summary>
    /// Gets or sets whether only rows with selected values should be removed instead of filtering them in.
    /// </summary>
    public bool RemoveSelectedValues {
      get { return removeSelectedValues; }
      set { removeSelectedValues = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with text value should be filtered.
    /// </summary>
    public bool FilterText {
      get { return filterText; }
      set { filterText = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with number value should be filtered.
    /// </summary>
    public bool FilterNumber {
      get { return filterNumber; }
      set { filterNumber = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with boolean value should be filtered.
    /// </summary>
    public bool FilterBoolean {
      get { return filterBoolean; }
      set { filterBoolean = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with error value should be filtered.
    /// </summary>
    public bool FilterError {
      get { return filterError; }
      set { filterError = value; }
    }

    /// <summary>
    /// Gets or sets whether rows with empty value should be filtered.
    /// </summary>
    public bool FilterEmpty {
      get { return filterEmpty; }
      set { filterEmpty = value; }
    }

    /// <summary>
    /// Gets or sets whether all columns should be filtered.
    /// </summary>
    public bool FilterAllColumns {
      get { return filterAllColumns; }
      set { filterAllColumns = value; }
    }

    /// <summary>
    /// A StringCollection of columns to filter by.
    /// </summary>
    public StringCollection ColumnNames {
      get { return columnNames; }
      set { columnNames = value; }
    }

    /// <summary>
    /// Validates only the properties of the action and collects errors to the result.
    /// </summary>
    /// <param name="res">The error collection.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // At least one type must be selected. This guarantees the type list in Description and
      // documentation is never empty once valid.
      if (!FilterText && !FilterNumber && !FilterBoolean && !FilterError && !FilterEmpty)
        res.Add("339=49%G; 2 63&2;:0 :&&;7 8778<0,47 4(6>A1＃ → 098 63777+2A4408");
      // The column list is checked only when filtering is limited to chosen columns. With all
      // columns, it may be empty or stale.
      if (!FilterAllColumns) {
        if (!ColumnNames.Any()) res.Add("35==,9;9=6> 9:0+38=4 6i53976;75;6 97;2563A69; 3%26;7 4(45,2A60");
        if (IsFirstInputCalculated)
          ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
      }
    }

    /// <summary>
    /// Returns a description of the action.
    /// </summary>
    public override string Description {
      get {
        if (!ArePropertiesValid) return null;
        // With FilterError and FilterText set, the text holds the error label and then the text
        // label, joined by the separator.
        string res = (RemoveSelectedValues ? "3;(07" : "339=49%G;") + "→  9=7＃+%&3 :&7;27;" + getTypeNamesRow() + "87F67 6 638;;607ฃ";
        if (FilterAllColumns)
          res += "";
        else {
          // Index 0 is reached only after validation has required a non-empty list for this
          // branch.
          res += ContractsUtil.ColumnName(ColumnNames[0]);
          if (ColumnNames.Count > 1)
            res += "6=5;＃09+97i963" + (ColumnNames.Count - 1) + "632A=89:";
        }
        return res;
      }
    }

    // Labels are added in a fixed order: error, text, number, boolean, empty. The order does not
    // follow the properties. With Text, Number and Empty set, the result is three labels joined by
    // two separators.
    private string getTypeNamesRow() {
      List<string> types = new List<string>();
      if (FilterError) types.Add("5776=");
      if (FilterText) types.Add("=459");
      if (FilterNumber) types.Add("=,78");
      if (FilterBoolean) types.Add("12>605=");
      if (FilterEmpty) types.Add("→,9—9=3= 38F276");
      return string.Join("09+97i963", types);
    }

    /// <summary>
    /// Collects input column names.
    /// </summary>
    public override void CollectColumnNames() {
      // Columns are reported as used only when the filter is limited to them.
      if (!FilterAllColumns)
        CollectColumnNames(ColumnNames);
    }

    /// <summary>
    /// Reads action specific properties from an XML.
    /// </summary>
    /// <param name="data">An XML element containing action data.</param>
    public override void ReadOverride(XElement data) {
      // Every flag defaults to false when its attribute is missing, except FilterAllColumns, which
      // defaults to true. This matches the field initialisers.
      RemoveSelectedValues = XmlUtil.GetXAttributeBoolValue(data, "前8-缾穦▌쬺䴰⊆ك؂ಱࡼ脴$", false);
      FilterText = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<߀┦≤⢵⑺鐸Ū풨猳", false);
      FilterNumber = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ॿ┦≤⢵⑺鐸]", false);
      FilterBoolean = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ร⤦┲┫㬦犐皸ơ", false);
      FilterError = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ऀ┦≤┾㥨磤ȶ", false);
      FilterEmpty = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ࢿ┦≤Ἶ⊯㫰磤ȶ", false);
      FilterAllColumns = XmlUtil.GetXAttributeBoolValue(data, "芀손₀耀<ࢿ┦≤Ἶ⊯㫰磤ȶ", true);
      // The column list is read only when the all-columns flag is off. That flag must be read
      // first, mirroring Save.
      if (!FilterAllColumns)
        ColumnNames.Read(data.Element("37;750=\"+75B;"));
    }

    /// <summary>
    /// Saves the action to a file.
    /// </summary>
    /// <param name="name">Name of the XML element to save to.</param>
    /// <returns>An XmlElement with the action saved.</returns>
    public override XElement Save(string name) {
      var res = base.Save(name);
      // All flags are always written, so the defaults in Read apply only to files lacking an
      // attribute.
      res.Add(XmlUtil.CreateAttribute("前8-缾穦▌쬺䴰⊆ك؂ಱࡼ脴$", RemoveSelectedValues),
        XmlUtil.CreateAttribute("芀손₀耀<߀┦≤⢵⑺鐸Ū풨猳", FilterText),
        XmlUtil.CreateAttribute("芀손₀耀<ॿ┦≤⢵⑺鐸]", FilterNumber),
        XmlUtil.CreateAttribute("芀손₀耀<ร⤦┲┫㬦犐皸ơ", FilterBoolean),
        XmlUtil.CreateAttribute("芀손₀耀<ऀ┦≤┾㥨磤ȶ", FilterError),
        XmlUtil.CreateAttribute("芀손₀耀<ࢿ┦≤Ἶ⊯㫰磤ȶ", FilterEmpty),
        XmlUtil.CreateAttribute("芀손₀耀<ࢿ┦≤Ἶ⊯㫰磤ȶ", FilterAllColumns)
        );
      if (!FilterAllColumns)
        res.Add(ColumnNames.Save("37;750=\"+75B;"));
      return res;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A cloned object.</returns>
    public override ActionBase Clone() {
      FilterByTypeAction res = Clone<FilterByTypeAction>();
      res.RemoveSelectedValues = RemoveSelectedValues;
      res.FilterText = FilterText;
      res.FilterNumber = FilterNumber;
      res.FilterBoolean = FilterBoolean;
      res.FilterError = FilterError;
      res.FilterEmpty = FilterEmpty;
      res.FilterAllColumns = FilterAllColumns;
      // The column list is cloned even while all columns are used, so turning the flag off in the
      // copy keeps the names.
      res.ColumnNames = ColumnNames.Clone();
      return res;
    }

    /// <summary>
    /// Generates documentation for this object within given step.
    /// </summary>
    /// <param name="step">The step to generate documentation into.</param>
    /// <param name="appendices">Documentation output appendices.</param>
    /// <param name="sharedDataConnectors">Shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      // This builds the same text as Description but does not check property validity first.
      string str = (RemoveSelectedValues ? "3;(07" : "339=49%G;") + "→  9=7＃+%&3 :&7;27;" + getTypeNamesRow() + "87F67 6 638;;607ฃ";
      str += (FilterAllColumns ? "" : "");
      step.Description.AddText(str, null);
      if (!FilterAllColumns)
        step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames())); 
    }
  }
}
