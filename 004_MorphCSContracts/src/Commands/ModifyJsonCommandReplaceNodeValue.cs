/*
 * Describes one JSON edit that replaces the value at a JSON path in a column. It holds the path, a
 * TypifiedText value, a date-insertion flag and a node-not-found option. It stores these as XML
 * attributes plus a "value" child element, and renders them as a short description and as
 * documentation text. Read and Save must use the same attribute and element names so that a saved
 * command reads back with the same settings, and Clone builds a separate command bound to another
 * action.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// The attributes link the class to its help topic key and to the ModifyJson capability.
  /// </summary>
  [HelpTopic("modifyjson-replacenodevalue")]
  [ActionCapability( ActionCapability.ModifyJson )]
  public class ModifyJsonCommandReplaceNodeValue : ModifyJsonCommandBase
  {
    private string _jsonPath = string.Empty;
    private TypifiedText _value = new TypifiedText( TypifiedTextType.Text );
    private bool _insertDates = false;
    /// <summary>
    /// This field has no initializer, so until Read runs it holds the enum's default value.
    /// </summary>
    private ModifyJsonNodeNotFoundOption _nodeNotFoundOption;


    public ModifyJsonCommandReplaceNodeValue( ModifyJsonAction action ) : base( action )
    {
    }



    public string JsonPath
    {
      get { return _jsonPath; }
      set { _jsonPath = value; }
    }



    public TypifiedText Value
    {
      get { return _value; }
      set { _value = value; }
    }



    public bool InsertDates
    {
      get { return _insertDates; }
      set { _insertDates = value; }
    }



    public ModifyJsonNodeNotFoundOption NodeNotFoundOption
    {
      get { return _nodeNotFoundOption; }
      set { _nodeNotFoundOption = value; }
    }



    public override string GetDescription( string columnName )
    {
      return "Replace node value at Json path "
             + StringUtil.InDoubleQuotes( JsonPath ) + " for column "
             + ContractsUtil.ColumnName( columnName );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      // Only the path and the value are validated, so InsertDates and NodeNotFoundOption accept
      // any value.
      ValidationUtil.ValidateRequiredStringProperty( res, JsonPath, "Json path", false );
      Value.ValidateProperties( res, "Value", true, parameters, FirstInput );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      Value.CollectParameterNames( refParameterNames );
    }




    public override void CollectColumnNames( List<string> refColumnNames )
    {
      Value.CollectColumnNames( refColumnNames );
    }



    public override void Read( XElement data )
    {
      // The path, the flag and the option are attributes of the given element, while Value is read
      // from its "value" child element; Save writes the same layout.
      JsonPath = XmlUtil.GetXAttributeValue( data, "json-path", true, false );
      Value.Read( data.Element( "value" ) );
      InsertDates = XmlUtil.GetXAttributeBoolValue( data, "insert-dates", false );
      // If the node-not-found-option attribute is missing, the option is set to Fail.
      NodeNotFoundOption = XmlUtil.GetXAttributeEnumValue<ModifyJsonNodeNotFoundOption>( data, "node-not-found-option", ModifyJsonNodeNotFoundOption.Fail );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                 XmlUtil.CreateAttribute( "json-path", JsonPath ),
                 Value.Save( "value" ),
                 XmlUtil.CreateAttribute( "insert-dates", InsertDates ),
                 XmlUtil.CreateAttribute( "node-not-found-option", NodeNotFoundOption )
             );
    }



    public override ModifyJsonCommandBase Clone( ModifyJsonAction action )
    {
      // Value is passed through Clone() rather than shared by reference. The other members are a
      // string and value types, which can be assigned directly.
      return new ModifyJsonCommandReplaceNodeValue( action )
      {
        JsonPath = this.JsonPath,
        Value = this.Value.Clone(),
        InsertDates = this.InsertDates,
        NodeNotFoundOption = this.NodeNotFoundOption
      };
    }



    public override void GenerateDocumentation( Step step, string columnName )
    {
      Paragraph paragraph = step.Description;
      paragraph.AddText(
        $"Replace node value for column {ContractsUtil.ColumnName( columnName )}, JSON path {StringUtil.InDoubleQuotes( this.JsonPath )}, with {Value.ToString( string.Empty, "value", false, string.Empty )}:" );

      // The date sentence is added only when InsertDates is set; otherwise the documentation says
      // nothing about dates.
      if ( InsertDates )
      {
        step.Description.AddText( "The node is an object and dates will be inserted if the values to be inserted are of type 'Date'." );
      }

      // Only Ignore produces the no-error sentence, and every other option is documented as
      // failing with an error message.
      step.Description.AddText(
        "If the node cannot be found then the action will " + ( this.NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Ignore
          ? "not do anything and no error message will be produced."
          : "fail with an error message." ) );
    }
  }
}
