/*
 * Describes a lookup step that fills a column of the first input from a second, lookup table.
 * LookupColumnName and ReturnColumnName are checked against the lookup table's output, and
 * ColumnName against the first input. The lookup table is held in LookupTable, whose setter also
 * wires SecondInput and records the table's name. The SecondTable overrides expose that pair to
 * ActionBase under generic names. DefaultValue takes part in validation, parameter collection,
 * reading and saving only when ValueNotFoundOption is UseDefault.
 */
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
/// Add or replace a column using a lookup table. It's similar to VLOOKUP function in Excel.
/// </summary>
[DisplayName("Lookup")]
[HelpTopic("lookup")]
[MiniHelp("Add or replace a column using a lookup table. It's similar to VLOOKUP function in Excel.")]
[ActionCategory("Transform", new string[] { "Basic" })]
[ActionCapabilityAttribute(ActionCapability.MergeData)]
public class LookupAction : ActionBase
{

 string m_columnName = string.Empty;
 string m_lookupColumnName = string.Empty;
 string m_returnColumnName = string.Empty;
 bool m_createNewColumn;
 // Set only through the LookupTable setter, which also keeps SecondInput in step with it.
 Table m_lookupTable;
 // Returned by LookupTableName only while m_lookupTable is null. Once a table is attached, that
 // table's own Name is reported instead.
 string m_lookupTableName = string.Empty;
 // Stays at the enum's default until ReadOverride, which falls back to KeepOriginal when the
 // attribute is missing.
 NoMatchOption m_valueNotFoundOption;

 // Starts as a constant-typed expression, so Read, ValidateProperties and Clone always have an
 // instance to work on.
 TypifiedExpression m_defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);

 public LookupAction()
  : base(2, 1)
 {
 }


 /// <summary>
 /// Names of new column. If this exists, it will be replaced.
 /// </summary>
 public string ColumnName
 {
  get { return m_columnName; }
  set { m_columnName = value; }
 }


 public string LookupColumnName
 {
  get { return m_lookupColumnName; }
  set { m_lookupColumnName = value; }
 }


 public string ReturnColumnName
 {
  get { return m_returnColumnName; }
  set { m_returnColumnName = value; }
 }


 /// <summary>
 /// Creates new column for the ColumnName.
 /// </summary>
 public bool CreateNewColumn
 {
  get { return m_createNewColumn; }
  set { m_createNewColumn = value; }
 }


 public NoMatchOption ValueNotFoundOption
 {
  get { return m_valueNotFoundOption; }
  set { m_valueNotFoundOption = value; }
 }


 public TypifiedExpression DefaultValue
 {
  get { return m_defaultValue; }
  set { m_defaultValue = value; }
 }


 public Table LookupTable
 {
  get { return m_lookupTable; }
  set
  {
   // Attaching a table points SecondInput at its Output and stores its name. Detaching clears
   // SecondInput but keeps the stored name, so LookupTableName still reports the last known table.
   m_lookupTable = value;
   if (m_lookupTable != null)
   {
	SecondInput = m_lookupTable.Output;
    LookupTableName = m_lookupTable.Name;
   }
   else
	SecondInput = null;
  }
 }


 public string LookupTableName
 {
  // The live table's name takes precedence over the stored one.
  get { return m_lookupTable != null ? m_lookupTable.Name : m_lookupTableName; }
  set { m_lookupTableName = value; }
 }


 public override Table SecondTable
 {
  get { return LookupTable; }
  set { LookupTable = value; }
 }


 public override string SecondTableName
 {
  get { return LookupTableName; }
  set { LookupTableName = value; }
 }


 public override string SecondTablePropertyName
 {
  get { return "LookupTable"; }
 }


 public override string SecondTablePropertyDisplayName
 {
  get { return "Lookup table"; }
 }


 public override void HandleSecondTableRename(Table table, string newName)
 {
  // Only a rename of the current lookup table updates the stored name, which is what
  // LookupTableName reports once the table is detached.
  if (table == SecondTable)
   LookupTableName = newName;
 }


 protected override void ValidatePropertiesOverride(ErrorCollection res)
 {
  ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
  ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "Lookup column name", false);
  ValidationUtil.ValidateRequiredStringProperty(res, ReturnColumnName, "Return column name", false);

  // The default expression is only required when it will be used.
  if (ValueNotFoundOption == NoMatchOption.UseDefault)
   DefaultValue.ValidateProperties(res, "Default value", true, null);

  if (IsFirstInputCalculated)
   ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName, null);

  // The lookup-side columns are checked in LookupTable's output and passed its name, while the
  // first-input check passes null.
  if (IsSecondInputCalculated)
  {
   ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
   ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, ReturnColumnName, LookupTable.Name);
  }
 }


 public override string Description
 {
  get
  {
   if (ArePropertiesValid)
   {
    // CreateNewColumn picks which name the summary shows. For example, with CreateNewColumn true,
    // ReturnColumnName "Price" gives "Create new column Price by using lookup with column …".
    string res = CreateNewColumn ? "Create new column " + ContractsUtil.ColumnName(ReturnColumnName) : "Replace column " + ContractsUtil.ColumnName(ColumnName);
    return res + " by using lookup with column " + ContractsUtil.ColumnName(LookupColumnName) + " from table " + ContractsUtil.TableName(LookupTableName);
   }

   return null;
  }
 }


 public override void CollectParameterNames()
 {
  // Parameters used by DefaultValue count as referenced only in UseDefault mode.
  if ( ValueNotFoundOption == NoMatchOption.UseDefault )
   DefaultValue.CollectParameterNames(RefParameterNames);
 }


 public override void CollectColumnNames()
 { 
  // All three names are collected whatever CreateNewColumn is set to.
  CollectColumnNames(new string[] { ColumnName, LookupColumnName, ReturnColumnName });
 }


 public override void ReadOverride(XElement data)
 {
  ColumnName = XmlUtil.GetXAttributeValue(data, "columnName", true);
  LookupColumnName = XmlUtil.GetXAttributeValue(data, "lookupColumnName", true);
  ReturnColumnName = XmlUtil.GetXAttributeValue(data, "returnColumnName", true);
  CreateNewColumn = XmlUtil.GetXAttributeBoolValue(data, "createNewColumn", false);
  ValueNotFoundOption = XmlUtil.GetXAttributeEnumValue<NoMatchOption>(data, "valueNotFoundOption", NoMatchOption.KeepOriginal);
  // In other modes DefaultValue keeps its current content, and Save omits it, so it does not
  // survive a save and read.
  if (ValueNotFoundOption == NoMatchOption.UseDefault)
   DefaultValue.Read(data.Element("defaultValue"));
 }


 public override XElement Save(string name)
 {
  XElement res = base.Save(name);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "columnName", ColumnName);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "lookupColumnName", LookupColumnName);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "returnColumnName", ReturnColumnName);
  res.Add(XmlUtil.CreateAttribute("createNewColumn", CreateNewColumn));
  res.Add(XmlUtil.CreateAttribute("valueNotFoundOption", ValueNotFoundOption));
  if (ValueNotFoundOption == NoMatchOption.UseDefault)
   res.Add(DefaultValue.Save("defaultValue"));

  return res;
 }


 public override ActionBase Clone()
 {
  LookupAction res = Clone<LookupAction>();
  res.ColumnName = ColumnName;
  res.LookupColumnName = LookupColumnName;
  res.ReturnColumnName = ReturnColumnName;
  res.CreateNewColumn = CreateNewColumn;
  res.ValueNotFoundOption = ValueNotFoundOption;
  // DefaultValue is cloned so that editing the copy's expression does not change this instance.
  res.DefaultValue = DefaultValue.Clone();
  return res;
 }


 public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
 {
  Paragraph par = step.Description;
  par.AddText("Use lookup to enter values of column " + ContractsUtil.ColumnName(ColumnName) + " from lookup table ");
  par.AddTableName(LookupTableName);
  par.AddText(" by column " + ContractsUtil.ColumnName(LookupColumnName) + ". ");
  if (CreateNewColumn)
   par.AddText("New column " + ContractsUtil.ColumnName(ReturnColumnName));
  else
   par.AddText("Column " + ContractsUtil.ColumnName(ReturnColumnName));

  par.AddText(" If a value is not found ");
  // The default branch covers UseDefault and any other value. The expression is shown as its own
  // paragraph, flagged by whether its type is Constant.
  switch (ValueNotFoundOption)
  {
   case NoMatchOption.KeepOriginal:
	   par.AddText("original value will remain.");
	   break;
     
   case NoMatchOption.MakeEmpty:
	   par.AddText("the column will have a null value.");
	   break;

   default:
	   par.AddText("the value of the column will be:");
	   step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
	   break;
  }
 }
}

}
