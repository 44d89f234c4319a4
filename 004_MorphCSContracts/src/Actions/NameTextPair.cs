/*
 * Pairs a name with typified text. The XML names are configurable: the name goes in an attribute
 * and the text in a child element, both named by properties on the pair. The collection sets the
 * default names on every item it inserts and rebuilds itself from XML. It forwards validation and
 * column and parameter name collection to each pair, and renders all pairs as a two-column
 * documentation table. DisplayName gives a "name = text" line and substitutes a resource string
 * for an empty side.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

public class NameTextPair : IXmlPersistable
{
  public const string DefaultNameAttributeName = "Name";
  public const string DefaultTextAttributeName = "Value";

  public NameTextPair() { }

  /// <summary>
  /// Writing new NameTextPair() with no arguments calls the parameterless constructor, not this
  /// one; C# prefers the overload without optional parameters. Both still end up with the default
  /// names.
  /// </summary>
  public NameTextPair(string nameAttributeName = DefaultNameAttributeName, string textAttributeName = DefaultTextAttributeName) {
    NameAttributeName = nameAttributeName;
    TextAttributeName = textAttributeName;
  }

  /// <summary>
  /// The attribute and element names keep their field-initializer defaults, "Name" and "Value".
  /// </summary>
  public NameTextPair(string name, TypifiedText text) {
    Name = name;
    Text = text;
  }

  private string nameAttributeName = NameTextPair.DefaultNameAttributeName;
  public string NameAttributeName {
    get => nameAttributeName;
    set { nameAttributeName = value; }
  }

  private string textAttributeName = NameTextPair.DefaultTextAttributeName;
  public string TextAttributeName {
    get => textAttributeName;
    set { textAttributeName = value; }
  }

  private string name = string.Empty;
  public string Name {
    get => name;
    set { name = value; }
  }

  /// <summary>
  /// A default text object exists so that Read can fill it in place.
  /// </summary>
  private TypifiedText text = new( TypifiedTextType.Text );
  public TypifiedText Text {
    get => text;
    set { text = value; }
  }

  public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset, string namePropertyName = "Name", string valuePropertyName = "Value") {
    // namePropertyName and valuePropertyName are passed in so that error messages can name the
    // caller's properties.
    ValidationUtil.ValidateRequiredStringProperty( res, Name, namePropertyName );
    Text.ValidateProperties( res, valuePropertyName, true, parameters, metaDataset );
  }

  public void CollectParameterNames(List<string> refParameterNames) => Text.CollectParameterNames( refParameterNames );
  public void CollectColumnNames(List<string> refColumnNames) => Text.CollectColumnNames( refColumnNames );

  public virtual void Read(XElement data) {
    // TextAttributeName is used as a child element name, not an attribute name, when the text is
    // read and saved.
    this.Name = XmlUtil.GetXAttributeValue( data, this.NameAttributeName );
    this.Text.Read( data.Element( this.TextAttributeName ) );
  }

  public virtual XElement Save(string name) =>
    new( name,
         XmlUtil.CreateAttribute( NameAttributeName, Name ),
         Text.Save( TextAttributeName )
    );

  /// <summary>
  /// The XML names are copied too, so a clone reads and writes the same XML as the original.
  /// </summary>
  public NameTextPair Clone() => new()
  {
    NameAttributeName = NameAttributeName,
    TextAttributeName = TextAttributeName,
    Name = Name,
    Text = Text.Clone()
  };

  /// <summary>
  /// Example: Name "" with text "x" gives the begins-here resource text + " = x". Name "a" with
  /// empty text gives "a = " + the ends-here resource text. Both empty gives "". The else-if is
  /// enough because the case where both are empty has already returned.
  /// </summary>
  public string DisplayName {
    get {
      if ( Name != null && Text != null ) {
        string name = Name;
        string text = Text.ToString( "ruleEngine", "parameterContext", false, string.Empty );
        if ( string.IsNullOrEmpty( name ) && string.IsNullOrEmpty( text ) ) {
          return string.Empty;
        } else {
          if ( string.IsNullOrEmpty( name ) ) {
            name = NameTextPairResources.Table_Element_Begins_Here;
          } else if ( string.IsNullOrEmpty( text ) ) {
            text = NameTextPairResources.Table_Element_Ends_Here;
          }
          return name + " = " + text;
        }
      }
      return string.Empty;
    }
  }
  public override string ToString() => DisplayName;
}

public class NameTextPairCollection : XmlPersistableCollection<NameTextPair>
{
  public NameTextPairCollection() { }
  public NameTextPairCollection(IEnumerable<NameTextPair> items) {
    AddRange( items );
  }

  /// <summary>
  /// These fields are readonly, set to the defaults, and never set anywhere else in the class, so
  /// every item in this collection uses "Name", "Value" and the "Item" element.
  /// </summary>
  private readonly string nameAttributeName = NameTextPair.DefaultNameAttributeName;
  private readonly string textAttributeName = NameTextPair.DefaultTextAttributeName;
  private readonly string elementName = NameTextPairCollection.DefaultElementName;

  protected override string ElementName { get { return this.elementName; } }

  public IEnumerable<string> Names { get { return this.Select( x => x.Name ); } }

  public const string DefaultElementName = "Item";

  /// <summary>
  /// Every item inserted through this hook gets the collection's names, so a pair created with
  /// custom names loses them when it is added.
  /// </summary>
  protected override void InsertItem(int index, NameTextPair item) {
    item.NameAttributeName = this.nameAttributeName;
    item.TextAttributeName = this.textAttributeName;
    base.InsertItem( index, item );
  }

  /// <summary>
  /// The collection is cleared first, so Read replaces the contents. Null data leaves the
  /// collection empty, and only children named by elementName are read.
  /// </summary>
  public override void Read(XElement data) {
    this.Clear();
    if ( data != null ) {
      foreach ( var itemXml in data.Elements( this.elementName ) ) {
        var item = new NameTextPair( this.nameAttributeName, this.textAttributeName );
        item.Read( itemXml );
        this.Add( item );
      }
    }
  }

  public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset, string namePropertyName = "Name", string valuePropertyName = "Value") {
    foreach ( var nameTextPair in this ) {
      nameTextPair.ValidateProperties( res, parameters, metaDataset, namePropertyName, valuePropertyName );
    }
  }

  public void CollectParameterNames(List<string> refParameterNames) {
    foreach ( var nameTextPair in this ) {
      nameTextPair.CollectParameterNames( refParameterNames );
    }
  }

  public void CollectColumnNames(List<string> refColumnNames) {
    foreach ( var nameTextPair in this ) {
      nameTextPair.CollectColumnNames( refColumnNames );
    }
  }

  public NameTextPairCollection Clone() => new(this.Select( x => x.Clone() ));

  public void GenerateDocumentation(Step step, string nameHeader = "Name", string valueHeader = "Value") {
    // Builds a two-column table: a header row first, then one row per pair holding the name and
    // the rendered text.
    Documentation.Table table = new( 2 );
    table.AddRow( nameHeader, valueHeader );
    foreach ( var item in this ) {
      table.AddRow( item.Name, item.Text.ToString( "ruleEngine", "getStringTest", false, string.Empty ) );
    }
    step.Items.Add( table );
  }
}
