/*
 * Describes a step that renames columns by means of a second, lookup table. OldColumnName and
 * NewColumnName name the two columns of that table which hold the old and new column names. The
 * lookup table is held in LookupTable, whose setter wires SecondInput and records the table's
 * name, and the SecondTable overrides expose it to ActionBase. Validation, reading, saving and
 * cloning deal only with the two column names.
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
/// Renames multiple columns using lookup table. It assumes that the lookup table has two columns with old and new names.
/// </summary>
[DisplayName("Rename columns with lookup")]
[HelpTopic("lookuprename")]
[MiniHelp("Rename multiple columns using a lookup table.")]
[ActionCategory("Transform", new string[] { "Advanced" })]
[ActionCapabilityAttribute(ActionCapability.RenameColumns)]
public class LookupRenameAction : ActionBase
{

 string m_oldColumnName = string.Empty;
 string m_newColumnName = string.Empty;
 // Set only through the LookupTable setter, which keeps SecondInput in step with it.
 Table m_lookupTable;
 // Reported by LookupTableName only while no table is attached.
 string m_lookupTableName = string.Empty;

 public LookupRenameAction()
  : base(2, 1)
 {
 }


 /// <summary>
 /// The column name that describes which column should be transformed.
 /// </summary>
 public string OldColumnName
 {
  get { return m_oldColumnName; }
  set { m_oldColumnName = value; }
 }


 /// <summary>
 /// The column name that describes what the column should be transformed to.
 /// </summary>
 public string NewColumnName
 {
  get { return m_newColumnName; }
  set { m_newColumnName = value; }
 }


 /// <summary>
 /// The lookup table that (mapping between old column names and new column names) should have two columns with old and new names.
 /// </summary>
 public Table LookupTable
 {
  get { return m_lookupTable; }
  set
  {
   // Detaching with null clears SecondInput but keeps the last stored name for LookupTableName.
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


 // After a rename of the current lookup table, the stored name matches the table's new name for
 // when it is later detached.
 public override void HandleSecondTableRename(Table table, string newName)
 {
  if (table == SecondTable)
   LookupTableName = newName;
 }


 protected override void ValidatePropertiesOverride(ErrorCollection res)
 {
  ValidationUtil.ValidateRequiredStringProperty(res, OldColumnName, "Old column name", false);
  ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New column name", false);
  // Also fires when both names are empty, alongside the required-property errors.
  if (OldColumnName == NewColumnName)
   res.AddError(new Error("Old and new column names must not be same."));

  // Both names are looked up only in the lookup table's output, never in the first input, because
  // they name the mapping columns rather than columns to rename.
  if (IsSecondInputCalculated)
  {
   ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, OldColumnName, LookupTable.Name);
   ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, NewColumnName, LookupTable.Name);
  }
 }


 public override string Description
 {
  get
  {
   if (ArePropertiesValid)
    return "Rename column names using lookup from table " + ContractsUtil.TableName(LookupTableName);

   return null;
  }
 }


 public override void CollectColumnNames()
 {
  // Both mapping column names are reported even though they belong to the lookup table rather than
  // the first input.
  CollectColumnNames(new string[] { OldColumnName, NewColumnName });
 }


 public override void ReadOverride(XElement data)
 {
  // Only the two column names are read here.
  OldColumnName = XmlUtil.GetXAttributeValue(data, "oldColumnName", true);
  NewColumnName = XmlUtil.GetXAttributeValue(data, "newColumnName", true);
 }


 public override XElement Save(string name)
 {
  XElement res = base.Save(name);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "oldColumnName", OldColumnName);
  XmlUtil.AddStringAttributeIfNotEmpty(res, "newColumnName", NewColumnName);
  return res;
 }


 public override ActionBase Clone()
 {
  LookupRenameAction res = Clone<LookupRenameAction>();
  res.OldColumnName = OldColumnName;
  res.NewColumnName = NewColumnName;
  return res;
 }


 public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
 {
  Paragraph par = step.Description;
  par.AddText("Rename column names using lookup from table ");
  par.AddTableName(LookupTableName);
  // The generated text explains how the two configured columns of the lookup table map old names
  // to new ones.
  par.AddText($". The old column name {ContractsUtil.ColumnName(OldColumnName)} is assumed to be in the 'old' column names column and the new column name {ContractsUtil.ColumnName(NewColumnName)} is assumed to be in the 'new' column names column.");
 }
}

}
