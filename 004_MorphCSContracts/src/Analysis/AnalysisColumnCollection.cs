/*
 * Ordered set of analysis columns looked up by ColumnName, with XML reading and saving and
 * copying. Each column is saved as an AnalysisColumn child element. Read clears the collection
 * before adding those children back, so reading replaces the contents rather than merging.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using System.Collections.Generic;

namespace Morph.CSContracts.Analysis;

public class AnalysisColumnCollection : KeyedCollection<string, AnalysisColumn>, IXmlPersistable
{
  public AnalysisColumnCollection() { }

  public AnalysisColumnCollection( IEnumerable<AnalysisColumn> items )
  {
    foreach( AnalysisColumn item in items )
    {
      Add( item );
    }
  }

  protected override string GetKeyForItem( AnalysisColumn item )
  {
    return item.ColumnName;
  }

  public AnalysisColumn? FindByKey( string key )
  {
    // Returns null for a null or unknown key instead of throwing as the indexer does.
    if( key is null || !Contains( key ) )
    {
      return null;
    }
    return base[ key ];
  }

  public bool KeyExists( string key )
  {
    return Contains( key );
  }

  /// <summary>
  /// Duplicate names are rejected with this message before the base class adds the key. This also
  /// covers additions made by Read and by the copying constructor.
  /// </summary>
  protected override void InsertItem( int index, AnalysisColumn item )
  {
    if( Contains( item.ColumnName ) )
    {
      throw new Exception( "Item of such key already exists." );
    }
    base.InsertItem( index, item );
  }

  /// <summary>
  /// Only moves the lookup entry to newKey, and the item has to be in this collection already; the
  /// item's ColumnName is left unchanged.
  /// </summary>
  public void ChangeKey( AnalysisColumn item, string newKey )
  {
    ChangeItemKey( item, newKey );
  }

  public void Read( XElement data )
  {
    Clear();
    var elements = data.Elements( "AnalysisColumn" );
    foreach( var element in elements )
    {
      var c = new AnalysisColumn();
      c.Read( element );
      Add( c );
    }
  }

  public XElement Save( string name )
  {
    var data = new XElement( name );
    foreach( var analysisColumn in this )
    {
      data.Add( analysisColumn.Save( "AnalysisColumn" ) );
    }
    return data;
  }

  public AnalysisColumnCollection Clone()
  {
    // Each column is cloned and then added through the constructor, so the copy holds separate
    // column objects.
    return new AnalysisColumnCollection( this.Select( c => c.Clone() ) );
  }
}
