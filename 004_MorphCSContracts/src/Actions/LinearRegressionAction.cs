/*
 * Holds the settings for a linear regression step over a category column and a numeric series
 * column, where the mode either adds a trend column or extra- or interpolates the series. The
 * properties are plain get/set pairs. ValidatePropertiesOverride checks them, ReadOverride and
 * Save map them to and from XML attributes plus a groupColumns child element, and Clone copies
 * them. Description and GenerateDocumentation turn them into text. NewColumnName is only
 * validated, collected, read and saved in LinearTrend mode, and GroupColumns only when
 * GroupByColumns is set.
 */
using System.Collections.Generic;

using System.Xml.Linq;

using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;

using Morph.CSContracts.Capabilities;

using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions
{

/// <summary>
/// Performs a simple linear regression on a series of values and then either adds a column with the linear trend,
/// or extra- or interpolates the values.
/// </summary>
[DisplayName("Linear regression")]
[HelpTopic("linearregression")]
[MiniHelp("Calculate simple linear regression for a series of values.")]
[ActionCategory("Transform", new string[] { "Advanced" })]
[ActionCapabilityAttribute(ActionCapability.LinearRegression)]
[ActionCapabilityAttribute(ActionCapability.AddColumn)]
[ActionCapabilityAttribute(ActionCapability.Statistics)]
public class LinearRegressionAction : ActionBase
{

 // Category and Series start empty, so the required-string checks in ValidatePropertiesOverride
 // report them until they are set.
 private string m_category = string.Empty;
 private string m_series = string.Empty;
 // The constructor leaves this at the enum's default value, while ReadOverride falls back to
 // LinearTrend when the mode attribute is absent.
 private LinearRegressionMode m_mode;
 private string m_newColumnName = string.Empty;
 private bool m_addColumnWithAlphaCoefficient;
 private bool m_addColumnWithBetaCoefficient;
 private bool m_groupByColumns;
 // Created here rather than left null, so ReadOverride can call Read on it directly and Clone can
 // call Clone on it.
 private StringCollection m_groupColumns = new StringCollection();

 public LinearRegressionAction()
  : base(1, 1)
 {
 }


 /// <summary>
 /// Categorical column name of the data.
 /// </summary>
 public string Category
 {
  get { return m_category; }
  set { m_category = value; }
 }


 /// <summary>
 /// Numeric column name of the data.
 /// </summary>
 public string Series
 {
  get { return m_series; }
  set { m_series = value; }
 }


 public LinearRegressionMode Mode
 {
  get { return m_mode; }
  set { m_mode = value; }
 }


 /// <summary>
 /// New column name for the LinearTrend column.
 /// </summary>
 public string NewColumnName
 {
  get { return m_newColumnName; }
  set { m_newColumnName = value; }
 }


 public bool AddColumnWithAlphaCoefficient
 {
  get { return m_addColumnWithAlphaCoefficient; }
  set { m_addColumnWithAlphaCoefficient = value; }
 }


 public bool AddColumnWithBetaCoefficient
 {
  get { return m_addColumnWithBetaCoefficient; }
  set { m_addColumnWithBetaCoefficient = value; }
 }


 public bool GroupByColumns
 {
  get { return m_groupByColumns; }
  set { m_groupByColumns = value; }
 }


 /// <summary>
 /// Columns to be used when grouping data.
 /// </summary>
 public StringCollection GroupColumns
 {
  get { return m_groupColumns; }
  set { m_groupColumns = value; }
 }


 protected override void ValidatePropertiesOverride(ErrorCollection res)
 {
  ValidationUtil.ValidateRequiredStringProperty(res, Category, "Category", false);
  ValidationUtil.ValidateRequiredStringProperty(res, Series, "Series", false);
  // This check also fires when both names are empty, so an unset action gets this error alongside
  // the two required-property errors.
  if (Category == Series)
   res.AddError(new Error("Category and Series must not be same."));

  // Only LinearTrend mode produces a named column, so the name is not checked in ExtraInterpolate
  // mode.
  if (Mode == LinearRegressionMode.LinearTrend)
  {
   ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New column name", false);
   ValidationUtil.ValidateColumnName(res, NewColumnName, "New column name");
  }

  // Turning grouping on without choosing any column is an error. When GroupByColumns is off, the
  // list contents are ignored.
  if (GroupByColumns && CollectionUtil.IsListNullOrEmpty(GroupColumns))
   res.Add("Please select at least one grouping column");

  // Checks that the columns exist only once the first input's dataset is available. Before that,
  // only the property-level checks above apply.
  if (IsFirstInputCalculated)
  {
   ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, Category, null);
   ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, Series, null);

   if (GroupByColumns)
    ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns, null);
  }
 }


 public override string Description
 {
  get
  {
   // The else binds to the inner if. The result is null when properties are invalid or when Mode
   // is neither LinearTrend nor ExtraInterpolate.
   if (ArePropertiesValid)
    if (Mode == LinearRegressionMode.LinearTrend)
     return "Add linear trend as " + ContractsUtil.ColumnName(NewColumnName) + " on " + ContractsUtil.ColumnName(Series);
    else
     if (Mode == LinearRegressionMode.ExtraInterpolate)
      return "Extra or interpolate values of " + ContractsUtil.ColumnName(Series);

   return null;
  }
 }


 public override void CollectColumnNames()
 {
  // Category and Series are always collected. The trend column and group columns are collected
  // only under the same conditions that ReadOverride and Save use for them.
  CollectColumnNames(new string[] { Category, Series });
  if(Mode == LinearRegressionMode.LinearTrend)
   CollectColumnNames(NewColumnName);
  if (GroupByColumns)
   CollectColumnNames(GroupColumns);
 }


 public override void ReadOverride(XElement data)
 {
  Category = XmlUtil.GetXAttributeValue(data, "category", true);
  Series = XmlUtil.GetXAttributeValue(data, "series", true);
  // A document without a mode attribute is read as LinearTrend. Save always writes the attribute.
  Mode = XmlUtil.GetXAttributeEnumValue<LinearRegressionMode>(data, "mode", LinearRegressionMode.LinearTrend);
  // In other modes NewColumnName keeps whatever value it already had, which is empty on a fresh
  // instance.
  if (Mode == LinearRegressionMode.LinearTrend)
   NewColumnName = XmlUtil.GetXAttributeValue(data, "newColumnName", true);

  AddColumnWithAlphaCoefficient = XmlUtil.GetXAttributeBoolValue(data, "addColumnWithAlphaCoefficient", false);
  AddColumnWithBetaCoefficient = XmlUtil.GetXAttributeBoolValue(data, "addColumnWithBetaCoefficient", false);

  GroupByColumns = XmlUtil.GetXAttributeBoolValue(data, "groupByColumns", false);

  // The groupColumns element is read only when the flag is set. Otherwise GroupColumns is left as
  // it was.
  if (GroupByColumns)
   GroupColumns.Read(data.Element("groupColumns"));
 }


 public override XElement Save(string name)
 {
  XElement res = base.Save(name);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "category", Category);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "series", Series);
  // Mode is written unconditionally, unlike the string attributes above it, which are skipped when
  // empty.
  res.Add(XmlUtil.CreateAttribute("mode", Mode));
  if (Mode == LinearRegressionMode.LinearTrend)
   XmlUtil.AddStringAttributeIfNotEmpty(res, "newColumnName", NewColumnName);
  res.Add(XmlUtil.CreateAttribute("addColumnWithAlphaCoefficient", AddColumnWithAlphaCoefficient),
          XmlUtil.CreateAttribute("addColumnWithBetaCoefficient", AddColumnWithBetaCoefficient));

  res.Add(XmlUtil.CreateAttribute("groupByColumns", GroupByColumns));
  // The group list is saved only while the flag is on, so a list kept while grouping is off is not
  // persisted.
  if (GroupByColumns)
   res.Add(GroupColumns.Save("groupColumns"));

  return res;
 }


 public override ActionBase Clone()
 {
  LinearRegressionAction res = Clone<LinearRegressionAction>();
  res.Category = Category;
  res.Series = Series;
  res.Mode = Mode;
  res.NewColumnName = NewColumnName;
  res.AddColumnWithAlphaCoefficient = AddColumnWithAlphaCoefficient;
  res.AddColumnWithBetaCoefficient = AddColumnWithBetaCoefficient;
  res.GroupByColumns = GroupByColumns;
  // GroupColumns is the only reference-type member copied here, and it is cloned so the copy does
  // not share the collection with this instance.
  res.GroupColumns = GroupColumns.Clone();
  return res;
 }


 public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
 {
  if (Mode == LinearRegressionMode.LinearTrend)
  {
   step.Description.AddText("Add column " + ContractsUtil.ColumnName(NewColumnName) + " with linear regression of column " + ContractsUtil.ColumnName(Series)
                            + " by column " + ContractsUtil.ColumnName(Category) + ".");
   // This note is added only in LinearTrend mode; ExtraInterpolate gets just the description
   // sentence.
   step.AddParagraph("Categories in the source data that do not have a valid data set available will have no corresponding row in the result.");
  }
  else
  if (Mode == LinearRegressionMode.ExtraInterpolate)
   step.Description.AddText("Extra or interpolate column " + ContractsUtil.ColumnName(Series) +
                            " where possible in every category of " + ContractsUtil.ColumnName(Series) +
                            " by column " + ContractsUtil.ColumnName(Category) + ".");

  if (AddColumnWithAlphaCoefficient)
   step.AddParagraph("Also add column <alpha> with alpha coefficient of the linear regression.");
  if (AddColumnWithBetaCoefficient)
   step.AddParagraph("Also add column <beta> with beta coefficient of the linear regression.");

  // Unlike validation, the documentation silently omits an empty group list instead of reporting
  // it.
  if (GroupByColumns && !CollectionUtil.IsListNullOrEmpty(GroupColumns))
  {
   step.Items.Add(new Paragraph("Group source data by these columns before the calculation:"));
   step.Items.Add(new List(Morph.CSContracts.Documentation.ListType.Unordered, GroupColumns.ToColumnNames()));
  }
 }

}

}
