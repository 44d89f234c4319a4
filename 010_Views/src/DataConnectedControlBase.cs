/*
 * A user control that holds a data connector; setting DataConnector stores it and then calls the
 * overridable OnDataConnectorChanged hook, while the other hooks do nothing by default and TryRun
 * returns true without calling its callback.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;

internal abstract class DataConnectedControlBase : UserControl
{
    private DbDataConnectorBase dataConnector;
    #region  Service

    public virtual void Initialize()
    {
    }
    
    public virtual void OnDataConnectorChanged()
    {
    }
    
    public virtual void OnConnectorAssigned(DbDataConnectorBase data)
    {
    }

    public virtual bool TryRun(Action showMessage)
    {
        return true;
    }
    #endregion

    #region Properties

    public DbDataConnectorBase DataConnector
    {
        get => dataConnector;
        set
        {
            dataConnector = value;
            // Runs after the field is set, so overrides see the new connector.
            OnDataConnectorChanged();
        }
    }

    #endregion
}
