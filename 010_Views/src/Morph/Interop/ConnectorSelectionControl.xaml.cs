/*
 * Lets the user choose how a data-connector action gets its connector, either an existing one from
 * a combo box or a new one made through a dialog, and then creates that action and adds it to the
 * work area. LoadActionContext must run first. It stores the accepted connector types, the action
 * type and an optional command type, which the IsMatch filters, the labels and AddAction all read
 * later. Configure, also reached from the add button, builds the action, fills in its connector
 * definition and command, and passes it to AddActionButtonsControl.AddAction. ConnectorChanged is
 * raised only when that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.ActionCatalog;
using Morph.Workflow.WorkArea;

namespace Morph.Interop
{
    internal sealed partial class DataConnectorSelector : UserControl
    {
        /// <summary>
        /// The values are cast to and from ModeSwitch.SelectedMode as ints, so 0 and 1 must match
        /// the order of the switch's entries.
        /// </summary>
        private enum ConnectorMode
        {
            New = 0,
            Existing = 1
        }

        /// <summary>
        /// When this is null or empty, the action takes no connector and both IsMatch overloads
        /// reject everything.
        /// </summary>
        private Type[] dataConnectorTypes;

        private Type actionType;

        private Type commandType;

        public event EventHandler ConnectorChanged;

        public DataConnectorSelector()
        {
            this.InitializeComponent();

            this.ConnectorComboBox.HideCommands();
            // Both callbacks route to the IsMatch overloads, so the combo box lists only
            // connectors whose type is in dataConnectorTypes.
            this.ConnectorComboBox.ExternalIsMatchCallback = this.IsMatch;
            this.ConnectorComboBox.ExternalMappingIsMatchCallback = this.IsMatch;
        }

        public void LoadActionContext(Type[] dataConnectorTypes, Type actionType, Type commandType)
        {
            this.dataConnectorTypes = dataConnectorTypes;
            this.actionType = actionType;
            this.commandType = commandType;

            bool hasDataConnectorTypes = !CollectionUtil.IsListNullOrEmpty(dataConnectorTypes);
            if (hasDataConnectorTypes)
            {
                this.ConnectorComboBox.Initialize(String.Empty, Global.Project, null, false, false);

                // The connector count is read after Initialize has filled the combo box, and it
                // decides the default mode.
                bool dataConnectorExists = this.ConnectorComboBox.GetDataConnectors().Count > 0;
                if (dataConnectorExists)
                {
                    this.ConnectorComboBox.SetSelectedIndex(0);
                }

                WpfUtil.SetVisibility(true, this.infoLabel, this.ModeSwitch);
                WpfUtil.SetVisibility(dataConnectorExists, this.ConnectorComboBox);

                // With no matching connectors, the switch starts in New and the combo box stays
                // hidden. The same flag is passed for the Existing entry on the next line.
                this.ModeSwitch.SelectedMode = dataConnectorExists ? (int)ConnectorMode.Existing : (int)ConnectorMode.New;
                this.ModeSwitch.SetSelectedIndex((int)ConnectorMode.Existing, dataConnectorExists);
            }
            else
            {
                this.ConnectorComboBox.ClearDataConnectors();
                WpfUtil.SetVisibility(false, this.infoLabel, this.ModeSwitch, this.ConnectorComboBox);
            }

            this.statusStackPanel.SetAction(actionType);

            // The label is shown only when a command type was given.
            WpfUtil.SetVisibility(commandType != null, this.typeNameLabel);
            if (commandType != null)
            {
                string commandName = commandType.Name;
                // A throwaway instance is created by type name only to ask for the command's
                // display name. If the action isn't IActionWithCommands, the CLR type name is
                // kept.
                IActionWithCommands actionInstanceWithCommands = ActionBase.Create(this.actionType.Name) as IActionWithCommands;
                if (actionInstanceWithCommands != null)
                {
                    commandName = actionInstanceWithCommands.GetCommandDisplayName(commandType);
                }

                this.typeNameLabel.Text = $"Command: {commandName}";
            }
            else
            {
                this.typeNameLabel.Text = String.Empty;
            }

            // Both badges are chosen by whether any connector types were supplied.
            this.dataConnectorTitle.Badge = hasDataConnectorTypes ? "BadgeA" : "BadgeB";
            this.typeNameLabel.Badge = hasDataConnectorTypes ? "BadgeC" : "BadgeA";
        }

        #region Event handler

        private void OnDataConnectorTypeChanged(object sender, EventArgs e)
        {
            this.OnDataConnectorTypeChanged();
        }

        private void OnDataConnectorTypeChanged()
        {
            // The combo box is visible only in Existing mode.
            WpfUtil.SetVisibility(this.GetConnectionMode() == ConnectorMode.Existing, this.ConnectorComboBox);
        }

        private bool IsMatch(DataConnectorBase dataConnector)
        {
            // Matching compares exact runtime types, so a subclass of a listed type does not
            // match.
            return !CollectionUtil.IsListNullOrEmpty(this.dataConnectorTypes) && this.dataConnectorTypes.Contains(dataConnector.GetType());
        }

        private bool IsMatch(DataConnectorInfo mapping)
        {
            return !CollectionUtil.IsListNullOrEmpty(this.dataConnectorTypes) && this.dataConnectorTypes.Contains(mapping.DataConnectorType);
        }

        private ConnectorMode GetConnectionMode()
        {
            return (ConnectorMode)this.ModeSwitch.SelectedMode;
        }

        private void SetConnectionMode(ConnectorMode mode)
        {
            this.ModeSwitch.SelectedMode = (int)mode;
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            this.Configure();
        }

        /// <summary>
        /// This is the public entry point. The event fires only when AddAction returns true, so a
        /// cancel or a warning raises nothing.
        /// </summary>
        public void Configure()
        {
            if (this.AddAction())
            {
                this.RaiseConnectorChanged(EventArgs.Empty);
            }
        }

        private bool AddAction()
        {
            // A fresh action is created by type name on every call.
            ActionBase action = ActionBase.Create(this.actionType.Name);

            IActionWithDataConnector actionWithDataConnector = action as IActionWithDataConnector;
            // Actions that don't implement IActionWithDataConnector skip the connector step
            // entirely.
            if (actionWithDataConnector != null)
            {
                if (this.GetConnectionMode() == ConnectorMode.Existing)
                {
                    DataConnectorComboBoxItem item = this.ConnectorComboBox.SelectedItem();
                    if (item != null)
                    {
                        actionWithDataConnector.DataConnectorDefinition.Name = item.Name;
                        actionWithDataConnector.DataConnectorDefinition.IsShared = item.IsShared;
                    }
                    else
                    {
                        // With no selection, the drop-down opens, a warning is shown and false is
                        // returned, so no action is added.
                        this.ConnectorComboBox.SetFocusAndOpenDropDown();

                        ErrorDisplay.ShowWarningOk("Select an existing data connector, or select New Data Connector to create a new data connection.", this);

                        return false;
                    }
                }
                else
                {
                    List<DataConnectorInfo> userChooseableDataConnectorMappings = new List<DataConnectorInfo>();
                    // The connector kinds offered in the dialog are filtered by the same mapping
                    // IsMatch.
                    userChooseableDataConnectorMappings.AddRange(DataConnectorCatalog.LoadAvailableDataConnectorsForAdd().Where(IsMatch));

                    DataConnectorBase newDataConnector = AddDataConnectorDialog.ShowDialog(userChooseableDataConnectorMappings, String.Empty, Window.GetWindow(this));
                    if (newDataConnector != null)
                    {
                        actionWithDataConnector.DataConnectorDefinition.Name = newDataConnector.Name;
                        // A newly created connector is always marked shared, while an existing one
                        // copies the item's IsShared.
                        actionWithDataConnector.DataConnectorDefinition.IsShared = true;
                    }
                    else
                    {
                        //the user clicked cancel
                        return false;
                    }
                }
            }

            IActionWithCommands actionWithCommand = action as IActionWithCommands;
            // The command is set only when the action supports commands and a command type was
            // loaded.
            if (actionWithCommand != null && commandType != null)
            {
                actionWithCommand.SetCommand(this.commandType);
            }

            // This result decides whether Configure raises ConnectorChanged.
            return AddActionButtonsControl.AddAction(action, Global.WorkArea, Window.GetWindow(this));
        }

        protected void RaiseConnectorChanged(EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            this.ConnectorChanged?.Invoke(this, e);
        }

        #endregion Event handler
    }
}
