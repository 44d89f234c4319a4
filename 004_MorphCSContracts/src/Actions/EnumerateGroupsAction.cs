using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Enumerates all combinations of values of source columns. Adds the result to the new column.
  /// </summary>
  [DisplayName("Enumerate groups")]
  [HelpTopic("enumerategroups")]
  [MiniHelp("Enumerate all combinations of values in selected columns.")]
  [ActionCategory("Transform", "Advanced")]
  [ActionCapability(ActionCapability.EnumerateRows)]
  public class EnumerateGroupsAction : ActionBase
  {
    /// <summary>
    /// Initializes a new instance of the EnumerateGroupsAction class.
    /// </summary>
    public EnumerateGroupsAction()
      : base(1, 1)
    {}

    #region Private Fields

    /// <summary>
    /// Starts as an empty collection, so Any and Count never see null. An empty list still fails
    /// validation.
    /// </summary>
    private StringCollection _columnNames = new StringCollection();
    #endregion Private Fields
    public StringCollection ColumnNames
    {
      get { return _columnNames; }
      set { _columnNames = value; }
    }

    #region Protected IActionHasInheritanceProperties Methods implementation

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      // At least one column is required. Description indexes ColumnNames[0] only after validation
      // has passed.
      if (!ColumnNames.Any())
        res.Add(dw.alr(14776456));
      // Existence is checked only when the input dataset is calculated, because otherwise its
      // field names are not available.
      if (IsFirstInputCalculated)
        ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
    }

    public override string Description
    {
      get 
      { 
        if (!ArePropertiesValid)
          return null;
        // The first column is named and the rest are counted; for three columns the text names the
        // first and adds 2.
        string result = dw.alr(14745668) + ColumnNames[0].ColumnName();
        if (ColumnNames.Count > 1)
          result += dw.alr(14762970) + (ColumnNames.Count - 1) + dw.alr(14763068);
        return result; 
      }
    }
    #endregion Protected IActionHasInheritanceProperties Methods implementation

    /// <summary>
    /// Collects all columns referenced by the action into the given collection.
    /// </summary>
    public override void CollectColumnNames()
    {
      CollectColumnNames(ColumnNames);
    }

    #region Serialization Methods implementation

    /// <summary>
    /// Reads the action from the given XML element.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      ColumnNames.Read(data.Element(dw.alr(14768621)));
    }

    /// <summary>
    /// Saves the action to an XML element.
    /// </summary>
    public override XElement Save(string name)
    {
      XElement result = base.Save(name);
      result.Add(ColumnNames.Save(dw.alr(14768621)));
      return result;
    }

    /// <summary>
    /// Creates a clone of the current action.
    /// </summary>
    public override ActionBase Clone()
    {
      EnumerateGroupsAction result = base.Clone<EnumerateGroupsAction>();
      result.ColumnNames = ColumnNames.Clone();
      return result;
    }

    public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      // A single column goes into the sentence; zero or several columns go to the list branch.
      if (ColumnNames.Count == 1)
        step.Description.AddText(dw.alr(14745767) + ColumnNames[0].ColumnName() + dw.alr(14763319));
      else 
      {
        step.Description.AddText(dw.alr(14745759));
        step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, ColumnNames.ToColumnNames()));
      }
    }
    #endregion Serialization Methods implementation
  }
}
