/*
 * Abstract WPF base for controls that edit a Salesforce command. It holds the command given at
 * construction and exposes its Action and first input null-safely. It offers virtual no-op hooks
 * for explorer selection, text changes and activation. It shares the busy-watcher and
 * ActionContainer handling of the other command controls.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using SFM = Morph.DataDrivers.Salesforce.SalesforceObjectExplorer;

using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Actions;

abstract class SalesforceCommandControl : UserControl
{
    SalesforceCommandBase salesforceCommand;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    public SalesforceCommandControl(SalesforceCommandBase salesforceCommand)
    {
        SetCommand(salesforceCommand);
    }

    public SalesforceCommandBase GetCommand()
    {
        return salesforceCommand;
    }

    private void SetCommand(SalesforceCommandBase value)
    {
        salesforceCommand = value;
    }

    public SalesforceCommandAction Action
    {
        get
        {
            return GetCommand()?.Action;
        }
    }

    public MetaDataset GetFirstInput()
    {
        return GetCommand()?.Action?.FirstInput;
    }

    public virtual void OnExplorerSelected(SFM se)
    {

    }

    public virtual void OnTypifiedTextChanged(TypifiedText sqlKeywordText)
    {

    }

    public virtual void OnActivated()
    {

    }

    AppControlWatcher spinner;
    public void Watch(Action<EventArgs> cancel)
    {
        // Each call replaces the stored watcher, so StopWatching detaches only the latest one.
        spinner = new AppControlWatcher(new object[] { Content }, cancel, Array.Empty<string>());
        spinner.Attach();
    }

    public void StopWatching()
    {
        spinner?.Detach();
    }

    #region ActionProperties

    ActionContainer actionContainer;

    public ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public void SetActionContainer(ActionContainer actionContainer)
    {
        // The container initializes from Content as it is at this call; passing null only clears
        // the field.
        this.actionContainer = actionContainer;
        actionContainer?.AutoInitializeProperties(this.Content);
    }
    #endregion
}
