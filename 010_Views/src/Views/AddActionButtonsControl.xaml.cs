/*
 * Lets the user confirm adding one action for a given data connector, optionally tied to a
 * specific command of that action. SetTargets must be called first: it stores the connector,
 * action type and command type and fills the description. Continue, which the button also calls,
 * builds a new action from the stored type, gives it the connector reference and command, and
 * hands it to AddActionButtonsControl.AddAction. ContinueRequested is raised only when that call
 * returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Workflow.ActionCatalog;
using Morph.CSContracts;
using System.Linq.Expressions;
using Morph.CSContracts.Commands;
using Morph.Engine;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.CodeGeneration;
using Morph.DataDrivers.Common.Data;
using Morph.CSContracts.Jobs.Triggers;
using System.Windows.Threading;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class ActionSelectionControl
{
    private DataConnectorBase dataConnector;
    private Type actionType;
    private Type commandType;
    public event EventHandler ContinueRequested;
    
    public ActionSelectionControl()
    {
        InitializeComponent();
    }

    public void SetTargets(DataConnectorBase dataConnector, Type actionType, Type commandType)
    {
        this.dataConnector = dataConnector;
        this.actionType = actionType;
        this.commandType = commandType;
        ConnectorSelector.SelectActionType(actionType);
        WpfUtil.SetVisibility(commandType != null, DescriptionBox);
        if (commandType != null)
        {
            var commandName = commandType.Name;
            // The shown name starts as the command's type name and is replaced only when a freshly
            // created action of the same type supplies its own display name.
            if (ActionBase.Create(this.actionType.Name) is IActionWithCommands actionWithCommands)
            {
                commandName = actionWithCommands.GetCommandDisplayName(commandType);
            }

            DescriptionBox.Text = Captions.CaptionActionAddAction4;
            DescriptionBox.SetSecondaryText(commandName);
            return;
        }

        // With no command the box is hidden and its text cleared, so a name from an earlier
        // SetTargets call does not remain.
        DescriptionBox.Text = string.Empty;
    }

    private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
    {
        Continue();
    }

    public void Continue()
    {
        if (TryAddAction())
        {
            OnContinueRequested(EventArgs.Empty);
        }
    }

    private bool TryAddAction()
    {
        // Without a prior SetTargets call, or with a null action type, nothing is added and
        // ContinueRequested is not raised.
        if (actionType == null)
        {
            return false;
        }

        var action = ActionBase.Create(actionType.Name);
        if (action is IActionWithDataConnector actionWithDataConnector)
        {
            // Any action that takes a connector needs dataConnector to have been set by
            // SetTargets.
            actionWithDataConnector.SetDataConnectorReference(dataConnector.Name, dataConnector.IsShared);
        }

        if (action is IActionWithCommands actionWithCommands && commandType != null)
        {
            actionWithCommands.SetCommand(commandType);
        }

        // This result alone decides whether Continue raises ContinueRequested.
        return AddActionButtonsControl.AddAction(action, Global.WorkArea, Window.GetWindow(this));
    }

    protected void OnContinueRequested(EventArgs e)
    {
        ContinueRequested?.Invoke(this, e);
    }
}
