using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

/// <summary>
/// These attributes set the name, help topic, short help, category and capability shown for this
/// action.
/// </summary>
[DisplayName( "Natural merge" )]
[HelpTopic( "naturalmerge" )]
[MiniHelp( "Merge another table on columns with same names." )]
[ActionCategory( "Transform", "Advanced" )]
[ActionCapability( ActionCapability.MergeData )]
public class NaturalMergeAction : ActionBase
{
  public NaturalMergeAction() : base( 2, 1 ) { }

  Table otherTable;
  public Table OtherTable {
    get => otherTable;
    // Setting a table also copies its name into tableName. Clearing the table leaves tableName as
    // it was, so the last known name is kept.
    set {
      otherTable = value;
      if ( otherTable != null ) {
        SecondInput = otherTable.Output;
        TableName = otherTable.Name;
      } else {
        SecondInput = null;
      }
    }
  }

  string tableName = string.Empty;
  /// <summary>
  /// Name of the table to make reconciliation against.  Must be stored here instead of just referencing the 
  /// external table object so that the name of the other table can be retained if the table object cannot be resolved.
  /// </summary>
  public string TableName {
    // Uses the live table's name while the table is resolved, and falls back to the stored name
    // otherwise.
    get => otherTable != null ? otherTable.Name : tableName;
    set { tableName = value; }
  }

  public override Table SecondTable {
    get => OtherTable;
    set => OtherTable = value;
  }

  public override string SecondTableName {
    get => TableName;
    set => TableName = value;
  }

  public override string SecondTablePropertyName => "OtherTable";

  public override string SecondTablePropertyDisplayName => ProjectNodeResources.Other_Table;

  /// <summary>
  /// Renames only when the renamed table is the same object as the second table. This keeps the
  /// stored fallback name in step with the new name.
  /// </summary>
  public override void HandleSecondTableRename(Table table, string newName) {
    if ( table == SecondTable ) {
      TableName = newName;
    }
  }

  NaturalMergeMode naturalMergeMode;
  public NaturalMergeMode NaturalMergeMode {
    get => naturalMergeMode;
    set { naturalMergeMode = value; }
  }

  public override void InitializeProperties(Table table) {
    base.InitializeProperties( table );
    // The action counts as edited only when a second table is resolved after base initialization.
    IsEdited = SecondTable != null;
  }

  /// <summary>
  /// Returns null while the properties are invalid, so no partial description is shown.
  /// </summary>
  public override string Description { get { return ArePropertiesValid ? ActionResources.Merge_table_with + ContractsUtil.TableName( TableName ) : null; } }

  /// <summary>
  /// Reads only the merge mode; if the attribute is missing, Lookup is used.
  /// </summary>
  public override void ReadOverride(XElement data) {
    NaturalMergeMode = XmlUtil.GetXAttributeEnumValue<NaturalMergeMode>( data, "NaturalMergeMode", CSContracts.NaturalMergeMode.Lookup );
  }

  /// <summary>
  /// Takes the element written by the base class and adds the merge mode as an extra attribute on
  /// it.
  /// </summary>
  public override XElement Save(string name) {
    var xSaved = base.Save( name );
    xSaved.Add( XmlUtil.CreateAttribute( "NaturalMergeMode", NaturalMergeMode ) );
    return xSaved;
  }

  public override ActionBase Clone() {
    // The merge mode is set on the copy here, after the base clone.
    var action = base.Clone<NaturalMergeAction>();
    action.NaturalMergeMode = NaturalMergeMode;
    return action;
  }

  /// <summary>
  /// Builds one description from text pieces: the merge phrase, the table name, a "where" phrase,
  /// and the mode description with a closing period.
  /// </summary>
  public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors) {
    step.Description.AddText( ActionResources.Merge_table_with, null );
    step.Description.AddTableName( TableName, true );
    step.Description.AddText( ActionResources.Where, null );
    step.Description.AddText( ActionResources.Natural_merge_mode__ + EnumUtil.GetEnumDescription( NaturalMergeMode ) + ".", null );
  }
}
