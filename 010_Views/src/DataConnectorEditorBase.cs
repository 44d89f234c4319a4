/*
 * Base for user controls that edit a database data connector. Subclasses show the connector's
 * properties, validate them, and write edits back through ApplyTo. Apply forwards to ApplyTo with
 * the DataConnector property, so that property has to be set first. The base also holds an
 * optional async schema-name loader, a title and hint pair handed out through InvokeTexts, and a
 * ValueChanged event exposed through add and remove methods.
 */
using Morph.CSContracts;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

internal abstract class DataConnectorEditorBase : UserControl
{
    private DbDataConnectorBase _dataConnector = null!;
    private Func<Task<List<string>>>? _schemaNamesLoader;
    private string? _title;
    private string? _hint;
    private StringEventHandler? _valueChanged;

    public abstract void ShowProperties();

    public abstract bool Validate(Action action);

    public abstract void ApplyTo(DbDataConnectorBase dataConnector);

    protected DataConnectorEditorBase()
    {
    }

    public DbDataConnectorBase DataConnector
    {
        get { return _dataConnector; }
        set { _dataConnector = value; }
    }

    public virtual void Apply()
    {
        ApplyTo(DataConnector);
    }

    public virtual Func<Task<List<string>>>? GetSchemaNamesLoader()
    {
        return _schemaNamesLoader;
    }

    public virtual void SetSchemaNamesLoader(Func<Task<List<string>>>? loader)
    {
        _schemaNamesLoader = loader;
    }

    public virtual void HandleClipboardChanged()
    {
    }

    public virtual double RequestedHeight
    {
        get { return 255; }
    }

    protected void SetTexts(string title, string hint)
    {
        _title = title;
        _hint = hint;
    }

    protected void InvokeTexts(Action<string> setTitle, Action<string> setHint)
    {
        // Unset or empty texts reach the callbacks as empty strings, never as null.
        var title = !string.IsNullOrEmpty(_title) ? _title : string.Empty;
        var hint = !string.IsNullOrEmpty(_hint) ? _hint : string.Empty;
        setTitle(title);
        setHint(hint);
    }

    protected string GetDefaultTitle()
    {
        return string.Empty;
    }

    protected string GetDefaultHint()
    {
        return string.Empty;
    }

    /// <summary>
    /// Rebuilds a connector's schema filter from its SQL dialect. Known system schemas become a
    /// blacklist with filtering switched on; when there are none, the blacklist is empty and
    /// filtering is switched off.
    /// </summary>
    public static void ResetSchemaFilter(DbDataConnectorBase dataConnector)
    {
        SqlDialectBase? dialect = null;
        try
        {
            dialect = DataAccessorsFactory.CreateSqlDialect(dataConnector);
        }
        catch
        {
        }

        // If creating the dialect throws, the exception is swallowed and the connector is left
        // unchanged.
        if (dialect == null)
        {
            return;
        }

        var systemSchemas = DataAccessorsFactory.CreateSqlDialect(dataConnector).SystemSchemas;
        if (!CollectionUtil.IsEnumerableNullOrEmpty(systemSchemas))
        {
            dataConnector.Schemas = new StringCollection(systemSchemas);
            dataConnector.FilterSchemasMode = FilterSchemasMode.Blacklist;
            dataConnector.FilterSchemas = true;
            return;
        }

        dataConnector.Schemas = new StringCollection();
        dataConnector.FilterSchemasMode = FilterSchemasMode.Blacklist;
        dataConnector.FilterSchemas = false;
    }

    protected string Localize(string text)
    {
        return Localizer.Localize(this, text);
    }

    public void AddValueChanged(StringEventHandler handler)
    {
        _valueChanged += handler;
    }

    public void RemoveValueChanged(StringEventHandler handler)
    {
        _valueChanged -= handler;
    }

    /// <summary>
    /// Handlers receive this editor as the sender.
    /// </summary>
    protected virtual void OnValueChanged(StringEventArgs e)
    {
        _valueChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the new value in StringEventArgs so subclasses can raise the event with a plain
    /// string.
    /// </summary>
    protected virtual void OnValueChanged(string value)
    {
        OnValueChanged(new StringEventArgs(value));
    }
}
