/*
 * Base for user controls that edit a SQL command, optionally against a data connector. Subclasses
 * implement showing, collecting and applying properties, while this class holds the command, the
 * connector, a change watcher and an action container. Assigning a connector stores it and then
 * calls a virtual hook for subclasses. Watching attaches an observer over the control's current
 * content that reports changes to a callback, and StopWatching detaches it.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

internal abstract class DataPanelBase : UserControl
{
    private SqlCommandBase? dbcommand;
    private DbDataConnectorBase? dataConnectorOverride;
    private AppControlWatcher? observer;

    private ActionContainer? actionContainer;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection parentChanges);

    public abstract void Apply();

    protected DataPanelBase()
        : base()
    {
    }

    /// <summary>
    /// The null-forgiving return hands back null if SetSqlCommand has not been called yet.
    /// </summary>
    public SqlCommandBase GetSqlCommand()
    {
        return this.dbcommand!;
    }

    public void SetSqlCommand(SqlCommandBase b)
    {
        this.dbcommand = b;
    }

    public virtual void Dispose()
    {
    }

    protected DbDataConnectorBase? GetDataConnector()
    {
        return this.dataConnectorOverride;
    }

    protected void SetDataConnector(DbDataConnectorBase b)
    {
        this.dataConnectorOverride = b;
    }

    /// <summary>
    /// The field is stored before the hook runs, so an override can already read the new connector
    /// through GetDataConnector.
    /// </summary>
    public void AssignDataConnector(DbDataConnectorBase b)
    {
        this.SetDataConnector(b);
        this.SetDataConnectorOverride(this.GetDataConnector()!);
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to react to a newly assigned connector.
    /// </summary>
    public virtual void SetDataConnectorOverride(DbDataConnectorBase b)
    {
    }

    /// <summary>
    /// Only the Content present at this call is observed, with no element-name filter passed.
    /// </summary>
    public void StartWatching(Action<EventArgs> b)
    {
        this.observer = new AppControlWatcher(new[]
        {
            this.Content
        }, b, Array.Empty<string>());
        this.observer.Attach();
    }

    public void StopWatching()
    {
        this.observer?.Detach();
    }

    /// <summary>
    /// Returns null both when no connector is assigned and when the factory throws, so callers must
    /// handle null.
    /// </summary>
    protected Morph.CSContracts.Database.SqlDialects.SqlDialectBase? CreateSqlDialect()
    {
        try
        {
            if (this.GetDataConnector() is null)
            {
                return null;
            }

            return Morph.CSContracts.DataConnectors.DataAccessorsFactory.CreateSqlDialect(this.GetDataConnector()!);
        }
        catch
        {
            return null;
        }
    }

    public ActionContainer? GetActions()
    {
        return this.actionContainer;
    }

    /// <summary>
    /// Passing null clears the container, and the property initialization from Content is skipped.
    /// </summary>
    public void SetActions(ActionContainer? actionContainer)
    {
        this.actionContainer = actionContainer;
        this.actionContainer?.AutoInitializeProperties(this.Content);
    }
}
