/*
 * Maps JSON property paths to output column names, keeps a persistable list of these mappings, and
 * compares mappings under a column-naming mode. The mode steers each part the same way: in
 * Explicit mode the collection reports and validates every ColumnName and the comparer counts it
 * in equality, while in other modes only JsonPath matters. Clones copy every item, so editing a
 * clone leaves the source list unchanged.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

using static dw;

/// <summary>
/// Сущность - отображающая колонку из JSON в видимую колоку
/// </summary>
public class ExtractJsonColumn : IXmlPersistable
{
    #region Constructor

    /// <summary>
    /// Chains to the two-argument constructor so both properties start as empty strings rather than
    /// null.
    /// </summary>
    public ExtractJsonColumn()
            : this( string.Empty, string.Empty )
    { }

    #endregion

    #region Public properties

    string _jsonPath = string.Empty;
    /// <summary>
    /// Значение (свойство), в печатаемом JSON, под которым будет виднаться значение
    /// </summary>
    public string JsonPath
    {
        get { return this._jsonPath; }
        set { this._jsonPath = value; }
    }

    string _columnName = string.Empty;
    /// <summary>
    /// Имя колонки, которая будет видна в датасете
    /// </summary>        
    public string ColumnName
    {
        get { return this._columnName; }
        set { this._columnName = value; }
    }

    #region Constructor B Backend

    public ExtractJsonColumn( string jsonPath, string columnName )
    {
        this.JsonPath = jsonPath;
        this.ColumnName = columnName;
    }

    #endregion

    #endregion

    #region Save and load

    /// <summary>
    /// Reads the same two attribute keys that Save writes, so a saved element reads back to the
    /// same path and name.
    /// </summary>
    public virtual void
        Read( XElement data )
    {
        // ------------
        this.JsonPath = XmlUtil.GetXAttributeValue( data, _185, true, false );
        this.ColumnName = XmlUtil.GetXAttributeValue( data, _186, true, false );
    }

    public virtual XElement
        Save( string name )
    {
        // ------------
        var result = new XElement( name );
        // An empty value is left out of the element instead of being written as an empty
        // attribute.
        XmlUtil.AddStringAttributeIfNotEmpty( result, _185, JsonPath, false );
        XmlUtil.AddStringAttributeIfNotEmpty( result, _186, ColumnName, false );
        return result;
        // -------------
    }

    #endregion

    #region ICloneable Members

    public ExtractJsonColumn Clone()
    {
        // A shallow copy is enough here because both fields are immutable strings, so changing a
        // clone's property never touches the original.
        return ( ExtractJsonColumn )MemberwiseClone();
    }

    #endregion
}

/// <summary>
/// Коллекция колонок JSON, которые будут видны 
/// </summary>
public class ExtractJsonColumnCollection : XmlPersistableCollection<ExtractJsonColumn>
{

    #region Constructors

    public ExtractJsonColumnCollection()
    { }

    /// <summary>
    /// Appends the given items in their order; the parameterless constructor leaves the list empty.
    /// </summary>
    public ExtractJsonColumnCollection( IEnumerable<ExtractJsonColumn> items ) => AddRange( items );
    public void Add( string jsonPath, string columnName ) => Add( new ExtractJsonColumn( jsonPath, columnName ) );

    #endregion

    /// <summary>
    /// Appends to the caller's list without removing duplicates; in any mode other than Explicit
    /// nothing is added.
    /// </summary>
    public void CollectColumnNames( ExtractJsonColumnNamesMode columnNamesMode, List<string> columnNames )
    {
        // -------
        if( columnNamesMode == ExtractJsonColumnNamesMode.Explicit )
        {
            // ----------
            foreach( ExtractJsonColumn column in this ) columnNames.Add( column.ColumnName );
            // -----------
        }
        // ------------
    }

    /// <summary>
    /// Errors are gathered, not thrown: an empty list adds one error, and every item is still
    /// checked. JsonPath is required in every mode, while ColumnName is required and checked as a
    /// column name only in Explicit mode.
    /// </summary>
    public void ValidateProperties( ExtractJsonColumnNamesMode columnNamesMode, ErrorCollection res )
    {
        // -------
        if( Count == 0 )
        {
            // ----------
            res.Add( _187 );
            // ----------
        }
        // -------
        foreach( ExtractJsonColumn column in this )
        {
            // --------
            if( columnNamesMode == ExtractJsonColumnNamesMode.Explicit )
            {
                // -----------
                ValidationUtil.ValidateRequiredStringProperty( res, column.ColumnName, _188 );
                ValidationUtil.ValidateColumnName( res, column.ColumnName, _188 );
                // ------------
            }
            // ------------
            ValidationUtil.ValidateRequiredStringProperty( res, column.JsonPath, _189 );
            // ------------
        }
        // ------------
    }

    /// <summary>
    /// Builds a new list on each read, in collection order, with empty paths included.
    /// </summary>
    public List<string> PropertyNames
    {
        get { return this.Select( c => c.JsonPath ).ToList(); }
    }

    /// <summary>
    /// Changes the items in place, so in PropertyName mode any earlier typed names are lost from
    /// this collection itself, not from a copy.
    /// </summary>
    public void ClearColumnNames( ExtractJsonColumnNamesMode columnNamesMode )
    {
        // ---------
        if( columnNamesMode == ExtractJsonColumnNamesMode.PropertyName )
        {
            // -----------
            foreach( ExtractJsonColumn column in this )
            {
                // -----------
                column.ColumnName = string.Empty;
                // -----------
            }
            // -----------
        }
        // -----------
    }

    #region Save and load

    protected override string ElementName
    {
        get { return _190; }
    }

    #endregion

    #region ICloneable Members

    /// <summary>
    /// Clones each item, so the new collection shares no ExtractJsonColumn instances with this one.
    /// </summary>
    public ExtractJsonColumnCollection Clone()
    {
        // ------------
        return new ExtractJsonColumnCollection( this.Select( c => c.Clone() ) );
        // ------------
    }

    #endregion
}

/// <summary>
/// Компарер колонок JSON, которые будут видны 
/// </summary>
public class ExtractJsonColumnComparer : IEqualityComparer<ExtractJsonColumn>
{
    #region Constructors

    /// <summary>
    /// Equals and GetHashCode both depend on this mode, so a comparer already in use by a
    /// hash-based set should keep the mode it was created with.
    /// </summary>
    public ExtractJsonColumnComparer( ExtractJsonColumnNamesMode columnNamesMode )
    {
        // --------
        ColumnNamesMode = columnNamesMode;
        // --------
    }

    #endregion

    #region Public properties (with backend)

    ExtractJsonColumnNamesMode _columnNamesMode;
    /// <summary>
    /// Режим заполнения имен столбцов.
    /// </summary>
    public ExtractJsonColumnNamesMode ColumnNamesMode
    {
        get { return this._columnNamesMode; }
        set { this._columnNamesMode = value; }
    }

    #endregion

    #region IEqualityComparer<ExtractJsonColumn> Members

    /// <summary>
    /// Example: paths "a.b" with names X and Y are equal in PropertyName mode but different in
    /// Explicit mode.
    /// </summary>
    public bool Equals( ExtractJsonColumn x, ExtractJsonColumn y )
    {
        // -----------
        if( ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit )
        {
            // ------------
            return x != null && y != null &&
                x.ColumnName == y.ColumnName &&
                x.JsonPath == y.JsonPath;
        }


        return x != null && y != null && x.JsonPath == y.JsonPath;
    }

    /// <summary>
    /// Hashes exactly the fields Equals compares in each mode, so items that compare equal also
    /// hash alike.
    /// </summary>
    public int GetHashCode( ExtractJsonColumn obj )
    {
        // ---------
        if( obj == null )
            return 0;
        if( ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit )
            return HashCode.Combine( obj.ColumnName, obj.JsonPath );
        return obj.JsonPath?.GetHashCode() ?? 0;
        // ---------
    }

    #endregion
}
