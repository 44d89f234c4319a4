/*
 * Pairs a name with a typified expression, saved as an element with a "Name" attribute and a
 * nested "Expression" child. The collection writes each pair as an "Item" element and gathers
 * parameter names from every pair's expression.
 */
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

public class NameExpressionPair : IXmlPersistable
{
  public NameExpressionPair() {
    Name = string.Empty;
    // An expression object is created up front because Read fills the existing Expression in place
    // and does not replace it.
    Expression = new TypifiedExpression( TypifiedExpressionType.Expression );
  }

  public NameExpressionPair(string name, string expressionValue = null, TypifiedExpressionType expressionType = TypifiedExpressionType.Expression) {
    Name = name;
    Expression = new( expressionValue, expressionType );
  }

  private string name;
  public string Name {
    get => name;
    set { name = value; }
  }

  private TypifiedExpression expression;
  public TypifiedExpression Expression {
    get => expression;
    set { expression = value; }
  }

  public void Read(XElement data) {
    // The element must carry a Name attribute; if it does not, Attribute returns null and reading
    // Value throws.
    Name = data.Attribute( "Name" ).Value;
    // Reads into the current Expression instance, so Expression must not have been set to null
    // before Read.
    Expression.Read( data.Element( "Expression" ) );
  }

  public XElement Save(string name) =>
    new XElement( name,
      XmlUtil.CreateAttribute( "Name", Name ),
      Expression.Save( "Expression" )
    );

  /// <summary>
  /// The expression is cloned and the name string is shared; strings are immutable, so the copy
  /// stays independent.
  /// </summary>
  public NameExpressionPair Clone() => new()
  {
    Name = Name,
    Expression = Expression.Clone()
  };
}

public class NameExpressionPairCollection : XmlPersistableCollection<NameExpressionPair>
{
  public NameExpressionPairCollection() { }
  public NameExpressionPairCollection(IEnumerable<NameExpressionPair> items) {
    AddRange( items );
  }

  protected override string ElementName { get { return "Item"; } }

  public IEnumerable<string> Names { get { return this.Select( x => x.Name ); } }

  public void CollectParameterNames(List<string> names) {
    foreach ( var nameValue in this ) {
      nameValue.Expression.CollectParameterNames( names );
    }
  }

  public NameExpressionPairCollection Clone() => new(this.Select( x => x.Clone() ));

}
