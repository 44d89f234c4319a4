/*
 * Pairs two names, written as "Name1" and "Name2" attributes on one element. The collection can be
 * built from pairs, value tuples or Tuple objects and writes each pair as an "Item" element.
 * AddOrReplace treats Name1 as a key: it replaces the first pair with that Name1 in place, or
 * appends a new pair if none matches.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

public class NamePair : IXmlPersistable
{
  private string name1 = string.Empty;
  private string name2 = string.Empty;

  public NamePair() { }
  public NamePair(string name1, string name2) {
    Name1 = name1;
    Name2 = name2;
  }

  public string Name1 {
    get => name1;
    set {
      name1 = value;
    }
  }

  public string Name2 {
    get => name2;
    set {
      name2 = value;
    }
  }

  public virtual void Read(XElement data) {
    Name1 = data.Attribute( "Name1" ).Value;
    Name2 = data.Attribute( "Name2" ).Value;
  }

  public virtual XElement Save(string name) =>
    new( name,
      XmlUtil.CreateAttribute( "Name1", Name1 ),
      XmlUtil.CreateAttribute( "Name2", Name2 )
    );

  /// <summary>
  /// MemberwiseClone copies only the two string references. Strings are immutable, so the clone can
  /// be changed on its own, and a derived runtime type is kept.
  /// </summary>
  public NamePair Clone() => (NamePair)MemberwiseClone();
  public override string ToString() => this.Name1 + " = " + this.Name2;
}

public class NamePairCollection : XmlPersistableCollection<NamePair>
{
  public NamePairCollection() { }
  public NamePairCollection(IEnumerable<NamePair> items) {
    AddRange( items );
  }

  public NamePairCollection(IEnumerable<(string, string)> items) {
    AddRange( items.Select( tuple => new NamePair( tuple.Item1, tuple.Item2 ) ) );
  }

  public NamePairCollection(IEnumerable<Tuple<string, string>> items) {
    AddRange( items.Select( tuple => new NamePair( tuple.Item1, tuple.Item2 ) ) );
  }

  public IEnumerable<string> Names1 { get { return this.Select( x => x.Name1 ); } }
  public IEnumerable<string> Names2 { get { return this.Select( x => x.Name2 ); } }

  protected override string ElementName { get { return "Item"; } }

  public NamePairCollection Clone() => new(this.Select( x => x.Clone() ));

  /// <summary>
  /// Adds or replaces the named attribute in the collection. 
  /// </summary>
  public void AddOrReplace(string key, string value) {
    // Each pair is tagged with its position. The index is cast to int? so that FirstOrDefault
    // gives null when nothing matches, instead of 0, which would look like a match at the first
    // position.
    var nameMatches = from item in this.Items.Select( ( x, i ) => new { pair = x, index = i } )
                      where item.pair.Name1 == key
                      select item.index as int?;

    // Matching uses string ==, which is ordinal and case-sensitive, and only the first match is
    // used. Given [("a","1"),("b","2")], AddOrReplace("b","3") finds index 1 and gives
    // [("a","1"),("b","3")], while AddOrReplace("c","4") appends a third pair.
    int? index = nameMatches.FirstOrDefault();
    if ( !index.HasValue ) {
      this.Add( new NamePair( key, value ) );
    } else {
      // The match is removed and the new pair is inserted at the same index, so the position of
      // the key in the list does not change.
      this.Items.RemoveAt( index.Value );
      this.Items.Insert( index.Value, new NamePair( key, value ) );
    }
  }
}
