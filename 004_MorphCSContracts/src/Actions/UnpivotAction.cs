using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Converts a matrix table into a ListOfValues.
  /// All other columns are repeated in the result throughout the conversion.
  /// </summary>
  [DisplayName("Unpivot")]
  [HelpTopic("unpivot")]
  [MiniHelp("Convert a matrix table into a straight table.")]
  [ActionCategory("Transform", "Excel", "Advanced")]
  [ActionCapability(ActionCapability.Unpivot)]
  public class UnpivotAction : ActionBase
  {
    string labelsColumnName = string.Empty;
    string dataColumnName = string.Empty;
    StringCollection exceptColumnNames = new StringCollection();
    
    /// <summary>
    /// Initializes a new instance, configuring input and output requirements.
    /// </summary>
    public UnpivotAction() : base(1, 1)
    {
      IsEdited = true;
    }

    /// <summary>
    /// Gets or sets the column name for the Labels columns in the result.
    /// </summary>
    public string LabelsColumnName
    {
      get { return labelsColumnName; }
      set { labelsColumnName = value; }
    }

    /// <summary>
    /// Gets or sets the column name for the Values columns in the result
    /// </summary>
    public string DataColumnName
    {
      get { return dataColumnName; }
      set { dataColumnName = value; }
    }

    /// <summary>
    /// If empty, all columns are unpivotted. Otherwise the column named in this collection are skipped from the transformation and repeated in the result.
    /// </summary>
    public StringCollection ExceptColumnNames
    {
      get { return exceptColumnNames; }
      set { exceptColumnNames = value; }
    }

    /// <summary>
    /// Validates the values for all properties in the action.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      // Labels and data column names may be left empty. Description and documentation then show
      // default labels in their place.
      ValidationUtil.ValidateColumnName(res, LabelsColumnName, Strings.LabelsColumnName);
      ValidationUtil.ValidateColumnName(res, DataColumnName, Strings.DataColumnName);

      // Except columns can only be checked against a calculated first input. Before that, missing
      // columns produce no error.
      if (IsFirstInputCalculated)
        ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ExceptColumnNames);
    }

    /// <summary>
    /// Returns a string representation of this instance.
    /// </summary>
    public override string Description
    {
      get { 
        if (ArePropertiesValid)
        {
          // For example, two except columns append Columns plus the count 2. The column names
          // themselves are not listed.
          string colNamesSummary = Strings.DoNotUnpivot;

          if (ExceptColumnNames.Any())
            colNamesSummary += $"{Strings.Columns}{ExceptColumnNames.Count}";

          colNamesSummary += Strings.AndSave + (string.IsNullOrEmpty(LabelsColumnName) ? Strings.Labels : LabelsColumnName).ColumnName();
          colNamesSummary += Strings.ColumnName + (string.IsNullOrEmpty(DataColumnName) ? Strings.Data : DataColumnName).ColumnName();

          return colNamesSummary;
        }
        
        return null; }
    }

    /// <summary>
    /// Adds the labels and data column names to the column names used by this action.
    /// </summary>
    public override void CollectColumnNames()
    {
      // Except column names are not collected here, only the two output column names.
      CollectColumnNames(new [] {LabelsColumnName, DataColumnName});
    }

    /// <summary>
    /// Called to read the related ActionBase subclass configuration fragment from an XElement.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      LabelsColumnName = XmlUtil.GetXAttributeValue(data, Strings.LabelsColumnName);
      DataColumnName = XmlUtil.GetXAttributeValue(data, Strings.DataColumnName);
      ExceptColumnNames.Read(data.Element(Strings.ExceptColumnNames));
    }
  
    /// <summary>
    /// Called if the configuration part of an action needs to be saved.
    /// </summary>
    public override XElement Save(string name)
    {
      XElement result = base.Save(name);

      // Empty column names are not written as attributes, so an unset name leaves no attribute in
      // the saved XML.
      XmlUtil.AddStringAttributeIfNotEmpty(result, Strings.LabelsColumnName, LabelsColumnName);
      XmlUtil.AddStringAttributeIfNotEmpty(result, Strings.DataColumnName, DataColumnName);
      result.Add(ExceptColumnNames.Save(Strings.ExceptColumnNames));

      return result;
    }

    /// <summary>
    /// Returns a new instance with exactly the same configuration.
    /// </summary>
    public override ActionBase Clone()
    {
      UnpivotAction result = base.Clone<UnpivotAction>();

      result.LabelsColumnName = LabelsColumnName;
      result.DataColumnName = DataColumnName;
      // The except list is cloned so editing the copy does not change this action.
      result.ExceptColumnNames = ExceptColumnNames.Clone();

      return result;
    }

    /// <summary>
    /// Called to format the output artifacts of an action.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      // The sentence is built in order from fixed text and the two column names. Empty names fall
      // back to bracketed default labels.
      step.Description.AddText(Strings.UnpivotColumnsExceptTheFirst);
      step.Description.AddText(string.IsNullOrEmpty(LabelsColumnName) ? Strings.LabelsSquareBracket : LabelsColumnName.ColumnName());
      step.Description.AddText(Strings.ColumnToContainColumnNamesAndColumn);
      step.Description.AddText(string.IsNullOrEmpty(DataColumnName) ? Strings.DataSquareBracket : DataColumnName.ColumnName());
      step.Description.AddText(Strings.ToContainTheValuesOfTheColumns);

      // Skipped columns end the description with a list. Otherwise the sentence is closed with a
      // dot.
      if (ExceptColumnNames.Any())
      {
        step.Description.AddText(Strings.SkippingTwo);
        step.Items.Add(new List(ListType.Unordered, ExceptColumnNames.ToColumnNames()));
      }
      else
        step.Description.AddText(Strings.Dot);
    }
  }
}
