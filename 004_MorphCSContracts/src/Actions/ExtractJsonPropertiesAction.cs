/*
 * Parses JSON held in one input column into new columns, one per entry of ColumnNames, placed by
 * InsertPosition and handled by PathNotFoundOption when a path is missing. ColumnNamesMode decides
 * whether each entry's ColumnName is used (Explicit) or ignored (PropertyName), and that choice
 * runs through validation, Description, column collection, saving and documentation alike. Save
 * first clears the entries' names on the live collection in PropertyName mode, so saving also
 * changes this object's state. ReadOverride and Save share the same keys, and Clone deep-copies
 * the collection and the position rule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions;

using static dw;

/// <summary>
/// Разбор JSON
/// </summary>
[DisplayName( "Extract JSON properties" )]
[HelpTopic( "extractjson" )]
[MiniHelp( "Create new columns with values from selected JSON properties." )]
[ActionCategory( "Transform", "Web" )]
[ActionCapability( ActionCapability.ParseJson )]
[LogicOwner( CodeOwners.BelriRo )]
public class ExtractJsonPropertiesAction : ActionBase, IActionWithInitializableColumn
{
    #region Constructors

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public ExtractJsonPropertiesAction()
        : base( 1, 1 )
    {

    }

    #endregion

    string _columnName = string.Empty;
    /// <summary>
    /// Колонка, в которой находится JSON для разбора
    /// </summary>
    public string ColumnName
    {
        get { return this._columnName; }
        set { this._columnName = value; }
    }

    ExtractJsonColumnNamesMode _columnNamesMode;
    /// <summary>
    /// Режим заполнения имен столбцов. 
    /// </summary>
    public ExtractJsonColumnNamesMode ColumnNamesMode
    {
        get { return this._columnNamesMode; }
        set { this._columnNamesMode = value; }
    }

    /// <summary>
    /// Starts as an empty collection, so callers can add entries without creating one first.
    /// </summary>
    ExtractJsonColumnCollection _columnNames = new ExtractJsonColumnCollection();
    /// <summary>
    /// Список столбцов.
    /// </summary>
    public ExtractJsonColumnCollection ColumnNames
    {
        get { return this._columnNames; }
        set { this._columnNames = value; }
    }

    ColumnPositionRule _insertPosition = new ColumnPositionRule( false );
    /// <summary>
    /// Позиция, в котрой вставляется разобранный JSON.
    /// </summary>
    public ColumnPositionRule InsertPosition
    {
        get { return this._insertPosition; }
        set { this._insertPosition = value; }
    }

    JsonPathNotFoundOption _pathNotFoundOption;
    /// <summary>
    /// Опция, определяющая действие при несоответствии данных и сруктуры JSON
    /// </summary>
    public JsonPathNotFoundOption PathNotFoundOption
    {
        get { return this._pathNotFoundOption; }
        set { this._pathNotFoundOption = value; }
    }

    #region IActionWithInitializableColumn Members

    /// <summary>
    /// Fills the source column only when none is set, so a column the user already chose is never
    /// overwritten.
    /// </summary>
    public void InitializeColumnName( string columnName )
    {
        // ------------
        if( string.IsNullOrEmpty( ColumnName ) )
        {
            // ------------
            ColumnName = columnName;
            // ------------
        }
        // ------------
    }

    #endregion

    #region Internal mechanics

    /// <summary>
    /// Errors from the source column, the entry list and the position rule are all gathered in one
    /// pass rather than stopping at the first.
    /// </summary>
    protected override void ValidatePropertiesOverride( ErrorCollection res )
    {
        // -----------
        ValidationUtil.ValidateRequiredStringProperty( res, ColumnName, _193 );
        ColumnNames.ValidateProperties( ColumnNamesMode, res );
        InsertPosition.ValidateProperties( res );
        // -----------
        if( IsFirstInputCalculated )
        {
            // --------
            ValidationUtil.ValidateColumnExistence( res, FirstInput.Dataset, ColumnName );
            // --------
        }
        // -----------
    }

    /// <summary>
    /// Returns null when properties are invalid, and also when the mode is neither PropertyName nor
    /// Explicit.
    /// </summary>
    public override string Description
    {
        // In Explicit mode at most two column names are spelled out. With five entries,
        // remainColumnCount is 5 - 2 = 3, and the text names the first two columns followed by the
        // count 3; exactly three entries use a separate ending for the single remaining column.
        get
        {
            // ----------
            if( ArePropertiesValid )
            {
                // ------------
                if( ColumnNamesMode == ExtractJsonColumnNamesMode.PropertyName )
                {
                    // ---------
                    if( ColumnNames.Count == 1 )
                        // -----------
                        return _195; // -------------
                                     // -----------
                    return
                        _196 + 
                        ColumnNames.Count +
                        _197;
                    // ---------
                }
                else if( ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit )
                {
                    // ---------
                    if( ColumnNames.Count == 1 )
                        // ----------
                        return
                            _150 +
                            ContractsUtil.ColumnName( ColumnNames[ 0 ].ColumnName ) +
                            _194;
                    // ----------
                    if( ColumnNames.Count == 2 )
                        // ----------
                        return
                            _198 +
                            ContractsUtil.ColumnName( ColumnNames[ 0 ].ColumnName ) +
                            _199 +
                            ContractsUtil.ColumnName( ColumnNames[ 1 ].ColumnName ) +
                            _194;
                    // ----------
                    int remainColumnCount = ColumnNames.Count - 2;
                    // ----------
                    if( remainColumnCount == 1 )
                        // ----------
                        return
                            _198 +
                            ContractsUtil.ColumnName( ColumnNames[ 0 ].ColumnName ) +
                            _199 +
                            ContractsUtil.ColumnName( ColumnNames[ 1 ].ColumnName ) +
                            _201;
                    // ----------
                    return
                        _198 +
                        ContractsUtil.ColumnName( ColumnNames[ 0 ].ColumnName ) +
                        _199 +
                        ContractsUtil.ColumnName( ColumnNames[ 1 ].ColumnName ) +
                        _202 +
                        remainColumnCount +
                        _203;
                    // ---------
                }
            }
            // ------------
            return null;
            // ------------
        }
    }

    /// <summary>
    /// Reports the JSON source column, the explicit output names (Explicit mode only) and the
    /// position rule's columns, all into the shared RefColumnNames list.
    /// </summary>
    public override void CollectColumnNames()
    {
        // --------
        CollectColumnNames( ColumnName );
        ColumnNames.CollectColumnNames( ColumnNamesMode, RefColumnNames );
        InsertPosition.CollectColumnNames( RefColumnNames );
        // --------
    }

    #endregion

    #region Save and Load

    public override void
        ReadOverride( XElement data )
    {
        // --------------
        ColumnName = XmlUtil.GetXAttributeValue( data, _186, true, false );
        // PropertyName and Fail are the values passed as defaults for the mode and the not-found
        // option.
        ColumnNamesMode = XmlUtil.GetXAttributeEnumValue( data, _204, ExtractJsonColumnNamesMode.PropertyName );
        // The entries and the position rule come from child elements, while the scalar settings
        // are attributes of data itself.
        ColumnNames.Read(
            data.Element( _205 ) );
        InsertPosition.Read(
            data.Element( _175 ) );
        PathNotFoundOption = XmlUtil.GetXAttributeEnumValue( data, _206, JsonPathNotFoundOption.Fail );
        // ------------
    }

    /// <summary>
    /// Writes the base element first and then this action's settings, using the keys ReadOverride
    /// reads, so a saved action loads back with the same settings.
    /// </summary>
    public override XElement
        Save( string name )
    {
        // ------------
        XElement result = base.Save( name );
        // ---------
        ColumnNames.ClearColumnNames( ColumnNamesMode );
        // ------------
        XmlUtil.AddStringAttributeIfNotEmpty( result, _186, ColumnName, false );
        result.Add(
            XmlUtil.CreateAttribute( _204, ColumnNamesMode ),
            ColumnNames.Save( _205 ),
            XmlUtil.CreateAttribute( _206, PathNotFoundOption ),
            InsertPosition.Save( _175 ) );
        // ------------
        return result;
        // -------------
    }

    #endregion

    #region Cloning

    public override ActionBase Clone()
    {
        // ------------
        ExtractJsonPropertiesAction result = base.Clone<ExtractJsonPropertiesAction>();
        result.ColumnName = this.ColumnName;
        result.ColumnNamesMode = this.ColumnNamesMode;
        // The collection and the position rule are cloned rather than shared, so editing the
        // clone's entries or position leaves this action unchanged; the string and enum values are
        // copied directly.
        result.ColumnNames = this.ColumnNames.Clone();
        result.InsertPosition = this.InsertPosition.Clone();
        result.PathNotFoundOption = this.PathNotFoundOption;
        return result;
        // ------------
    }

    #endregion

    #region Documentation

    /// <summary>
    /// Builds one sentence from the source column and the mode, adds the mode, position and
    /// not-found lines, then lists the entries: a bullet list of JSON paths in PropertyName mode,
    /// or a two-column table of output name and path in Explicit mode.
    /// </summary>
    public override void GenerateDocumentation( Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors )
    {
        // --------------
        step.Description.AddText( _207 +
                    ContractsUtil.ColumnName( ColumnName ) +
                    _114 +
                    ( ( ColumnNamesMode == ExtractJsonColumnNamesMode.PropertyName ) ?
                        _208 :
                        _209 ) +
                    _210 );

        // Neither mode-specific text is added when the mode has some other value.
        if( ColumnNamesMode == ExtractJsonColumnNamesMode.PropertyName )
            step.Description.AddText( _211 );
        else if( ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit )
            step.Description.AddText( _149 );
        step.Description.AddText( InsertPosition.GenerateDocumentation( _174, _175 ) );
        // Any option other than Fail selects the second text.
        step.Description.AddText( _212 + ( ( PathNotFoundOption == JsonPathNotFoundOption.Fail ) ? _213 : _214 ) );

        // Only the paths are listed here, since the entries' names are not used in this mode.
        if( ColumnNamesMode == ExtractJsonColumnNamesMode.PropertyName )
        {
            // -----------------
            step.Items.Add( new List( ListType.Unordered, ColumnNames.PropertyNames ) );
            // -----------------
        }
        else if( ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit )
        {
            // -----------------
            // Формируем таблицу выделенных столбцов JSON
            Documentation.Table columns = new Documentation.Table( 2 );
            // The header row uses the same two labels that name the ColumnName and JsonPath
            // properties in validation errors, so the table and the errors read alike.
            columns.AddRow( _188, _189 );
            foreach( ExtractJsonColumn c in ColumnNames )
                columns.AddRow(
                    new Text( ContractsUtil.ColumnName( c.ColumnName ) ),
                    new Text( c.JsonPath ) );
            step.Items.Add( columns );
            // -----------------
        }
        // --------------
    }

    #endregion
}
