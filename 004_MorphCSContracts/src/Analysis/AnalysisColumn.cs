/*
 * Persistable description of one analysis column: a name and an optional width, read from and
 * written to XML attributes of the same names. ReadReferences does nothing here and is left for
 * subclasses to override.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Database.SqlDialects;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Analysis;

public class AnalysisColumn : IXmlPersistable
{
  private string _ColumnName = string.Empty;
  private int? _Width;

  public AnalysisColumn() { }

  public AnalysisColumn( string columnName )
  {
    ColumnName = columnName;
  }

  public string ColumnName { get => _ColumnName; set => _ColumnName = value; }
  public int? Width { get => _Width; set => _Width = value; }

  public virtual void ReadReferences()
  { }

  public virtual void Read( XElement data )
  {
    ColumnName = XmlUtil.GetXAttributeValue( data, nameof( ColumnName ), true, false );
    Width = XmlUtil.GetXAttributeNullableIntValue( data, nameof( Width ) );
  }

  public virtual XElement Save( string name )
  {
    var data = new XElement( name,
      XmlUtil.CreateAttribute( nameof( ColumnName ), ColumnName )
    );
    XmlUtil.AddNullableValueAttribute( data, nameof( Width ), Width );
    return data;
  }

  public AnalysisColumn Clone()
  {
    // The fields here are a string and a nullable int, so this copy shares nothing mutable with
    // the original.
    return (AnalysisColumn)MemberwiseClone();
  }
}
