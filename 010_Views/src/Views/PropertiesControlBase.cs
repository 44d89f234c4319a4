/*
 * Abstract base for property editor controls that wrap a TableauCommandBase passed at
 * construction. It also holds an optional data connector and action container. AttachChangeHandler
 * watches the control's Content and calls the given callback on changes; DetachChangeHandler stops
 * the watch. Subclasses implement showing, diffing and applying properties.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views
{
  internal abstract class PropertiesControlBase : UserControl, IDisposable
  {
    public TableauDataConnectorBase DataConnector { get; private set; }

    private TableauCommandBase mCommand;

    private void SetCommand(TableauCommandBase pCommand)
    {
      mCommand = pCommand;
    }

    public TableauCommandBase GetCommand()
    {
      return mCommand;
    }

    public PropertiesControlBase(TableauCommandBase pCommand)
    {
      SetCommand(pCommand);
    }

    public virtual void SetDataConnector(TableauDataConnectorBase pTableauDataConnector, bool pEdit)
    {
      DataConnector = pTableauDataConnector;
    }
    
    public virtual void Dispose()
    {
    }
    
    public abstract void ShowProperties();
    public abstract void GetPropertyChanges(NamedItemCollection pPropertyChanges);

    public abstract void Apply();

    protected Action<EventArgs> changeCallback;
    private AppControlWatcher mMonitor;

    public void AttachChangeHandler(Action<EventArgs> pControlMonitorCallback)
    {
      changeCallback = pControlMonitorCallback;

      // The watcher covers only the Content present at this call; calling again replaces mMonitor
      // without detaching the earlier watcher.
      mMonitor = new AppControlWatcher(new object[] { Content }, changeCallback, Array.Empty<string>());
      mMonitor.Attach();
    }

    public void DetachChangeHandler()
    {
      // Safe to call before any attach, because the monitor may be null.
      mMonitor?.Detach();

      changeCallback = null;
    }

    private ActionContainer mContainer;

    public virtual ActionContainer Container
    {
      get
      {
        return mContainer;
      }
      set
      {
        mContainer = value;
        // Each container assigned auto-initializes the properties of the current Content;
        // assigning null just clears the field.
        mContainer?.AutoInitializeProperties(Content);
      }
    }
  }
}
