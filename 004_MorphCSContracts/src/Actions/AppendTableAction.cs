/*
 * Defines a recipe step that combines a second table with the main one, documented as new rows
 * below it when Position is Bottom and as new columns otherwise. The second table is held either
 * as a live Table reference or only by name. Setting the reference feeds that table's Output into
 * SecondInput and copies its name, and reading the name prefers the live table's current name over
 * the stored string. The base-class SecondTable and SecondTableName members simply route to
 * AppendTable and AppendTableName. Position is the only value this class itself adds to Save,
 * ReadOverride and Clone.
 */
namespace Morph.CSContracts.Actions;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Table = Morph.CSContracts.Table;


/// <summary>
/// Contains the append recipe step definition.
/// </summary>
[DisplayName(010_000_235)] // $Append another table$
[HelpTopic("append")]
[MiniHelp(010_000_236)]
[ActionCategory( "Transform", "Basic" )]
[ActionCapability(ActionCapability.AppendColumns)]
[ActionCapability(ActionCapability.AppendRows)]
public class AppendTableAction: ActionBase
{
  /// <summary>
  /// Chooses rows or columns: Bottom is documented as new rows, and any other value as new columns.
  /// </summary>
  private AppendPosition _position; 
  /// <summary>
  /// Linked second table, or null when none is linked; AppendTable, SecondTable and the name getter
  /// all depend on it.
  /// </summary>
  private Table? _appendingTable; 


  //=============================================================================================

  /// <summary>
  /// Constructs a new instance of Append One Table action.
  /// </summary>
  public AppendTableAction() : base( 2, 1 ) 
  {
  }

  //=============================================================================================
  //
  // Action-specific properties
  //
  //=============================================================================================

  /// <summary>
  /// Indicates the position where the append will occur.
  /// </summary>
  public AppendPosition Position
  {
    get
    { return _position; }
    set
    { _position = value; }
  }

  /// <summary>
  /// Table to append to the main table here.
  /// </summary>
  public Table? AppendTable
  {
    get
    { return _appendingTable; }
    set
    {
      _appendingTable = value;
      // A non-null table both becomes the second input and records its name, so the name survives
      // if the reference is cleared later.
      if( _appendingTable != null )
      {
        SecondInput = _appendingTable.Output;
        AppendTableName = _appendingTable.Name; 
      }
      else
      {
        // Clearing the table leaves the stored name untouched, so AppendTableName then returns the
        // last recorded name.
        SecondInput = null; 
      }
    }
  }

  /// <summary>
  /// Fallback name, used only while no Table object is linked.
  /// </summary>
  private string _appendTableName = string.Empty; 

  public string? AppendTableName
  {
    get
    {
      // The live table's name wins, so a renamed table is reported correctly even if this field
      // was not updated.
      if( _appendingTable != null )
      {
        return _appendingTable.Name; 
      }
      else
      {
        return _appendTableName; 
      }
    }
    set
    {
      // The null-forgiving operator only silences the compiler, so a null assignment is stored and
      // can be returned by the getter.
      _appendTableName = value!;
    }
  }

  //=============================================================================================
  //
  // ActionBase overridden methods 
  //
  //=============================================================================================


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.SecondTable" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override Table? SecondTable 
  { 
    get
    {
      return AppendTable; 
    }
    set
    {
      AppendTable = value; 
    }
  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.SecondTableName" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override string? SecondTableName
  {
    get
    {
      return AppendTableName; 
    }
    set
    {
      AppendTableName = value; 
    }
  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.SecondTablePropertyName" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override string SecondTablePropertyName
  { 
    get
    { 
      // Matches the name of the AppendTable property declared above.
      return $"AppendTable"; // Don't localize
    } 
  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.HandleSecondTableRename" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void HandleSecondTableRename( Table table, string newName ) 
  {
    // Uses a reference comparison, so only this exact linked instance triggers the update; a
    // different table with the same name is ignored.
    if( Object.ReferenceEquals( table, SecondTable )  )
    {
      AppendTableName = newName; 
    }
  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.InitializeProperties" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void InitializeProperties( Table table )
  {
    base.InitializeProperties( table );

    // Runs after base initialization, and marks the step as edited only when a second table is
    // already linked.
    IsEdited = (SecondTable != null);
  }


  //=============================================================================================
  //
  // IAction overridden methods 
  //
  //=============================================================================================


  //------------------------------------------------------------------------------------
  /// <summary>
  /// Gets the textual description of the Action.
  /// </summary>
  //------------------------------------------------------------------------------------
  public override string? Description 
  {
    get
    {
      // When properties are invalid the description is null, not a partial text.
      if( ArePropertiesValid )
      {
        // Combines the fixed vocabulary phrase with the name formatted by ContractsUtil, using the
        // live table's name when one is linked.
        string desc = VocabularyPOC.AP_WithTable + " " + ContractsUtil.TableName( AppendTableName ); 

        return desc; 
      }
      else
      {
        return(null); 
      }
    } 

  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Read" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void ReadOverride( XElement data )
  {
    // A missing position attribute falls back to Bottom, the row-appending case.
    Position = XmlUtil.GetXAttributeEnumValue( data, XmlAtt.Attribute_Position, AppendPosition.Bottom); 
  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Save" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override XElement Save( string name )
  {
    XElement root = base.Save(name); 
    // Adds Position to the element produced by the base class, which is the counterpart of
    // ReadOverride above.
    root.Add( XmlUtil.CreateAttribute( XmlAtt.Attribute_Position, Position ) ); 
    return root; 
  }




  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Clone" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override ActionBase Clone()
  {
    AppendTableAction copy = base.Clone<AppendTableAction>(); 
    // Position is the only field copied here; everything else comes from the base
    // Clone<AppendTableAction>() result.
    copy.Position = Position; 

    return copy; 
  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.GenerateDocumentation" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void GenerateDocumentation( Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors )
  {
    // Any Position other than Bottom produces the column wording.
    if( Position == AppendPosition.Bottom )
    {
      step.Description.AddText( VocabularyPOC.AP_AddTable ); 
      step.Description.AddTableName( AppendTableName, true ); 
      step.Description.AddText( VocabularyPOC.AP_AsNewRowsBelow ); 
    }
    else
    {
      step.Description.AddText( VocabularyPOC.AP_AddColumnsFromTable ); 
      step.Description.AddTableName( AppendTableName, true ); 
      step.Description.AddText( VocabularyPOC.AP_AsNewColumns ); 
    }

  }

}
