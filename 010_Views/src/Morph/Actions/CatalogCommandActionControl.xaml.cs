/*
 * Edits a catalog command action by letting a combo box pick the command type and hosting a child
 * editor built for that type. LoadCommandControl tears down the previous child and builds a new
 * one, bound to the matching command object stored on the action. ShowPropertiesOverride,
 * GetPropertyChangesOverride, Apply and Dispose each handle their own part and then delegate to
 * the current child. Changes in the child are forwarded through RaisePropertyChanged. Apply writes
 * the selected type back and replaces the action's Command with the one produced by the child.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class CatalogCommandActionControl : ActionEditorBase
    {
        /// <summary>
        /// Editor for the currently selected command type; null when that type has no dedicated
        /// control.
        /// </summary>
        private CatalogCommandControl2 _commandControl;

        public CatalogCommandActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if Action holds another action type.
        /// </summary>
        public CatalogCommandAction CastedAction => (CatalogCommandAction)Action;

        public override void ShowPropertiesOverride()
        {
            // If the combo still matches the stored type, the existing child is only refreshed;
            // otherwise the combo is reset to the stored type and a new child is built.
            if (_commandControl != null && CommandType == CastedAction.CommandType)
            {
                _commandControl.ShowProperties();
            }
            else
            {
                cboCommandType.Initialize<CatalogCommandActionType>(CastedAction.CommandType, null);
                LoadCommandControl();
            }
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // Records the type change with the stored value first and the selected value second,
            // then adds whatever the child reports.
            if (CommandType != CastedAction.CommandType) propertyChanges.AddItem(nameof(CastedAction.CommandType), CastedAction.CommandType, CommandType);
            _commandControl?.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            // The type is written even when no child exists; in that case the action's Command is
            // left as it was.
            CastedAction.CommandType = CommandType;

            if (_commandControl != null)
            {
                _commandControl.Apply();
                // The child applies its own edits before GetCommand, so the command returned
                // includes them.
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        public override void Dispose()
        {
            _commandControl?.Dispose();
            base.Dispose();
        }

        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                // Stops forwarding change notifications before disposal, so the old child cannot
                // raise changes after it is removed from the grid.
                _commandControl.StopWatching();
                _commandControl.Dispose();
                grid.Children.Remove(_commandControl);
            }

            switch (CommandType)
            {
                // Each case passes the action's own command object for that type, so every type
                // keeps its own settings when the user switches back and forth.
                case CatalogCommandActionType.AddOrUpdateFields:
                    _commandControl = new CatalogCommandAddOrUpdateFieldsControl(CastedAction.CommandAddOrUpdateFields);
                    break;
                case CatalogCommandActionType.UpdateAssetDescription:
                    _commandControl = new CatalogCommandUpdateAssetDescriptionControl(CastedAction.CommandUpdateAssetDescription);
                    break;
                case CatalogCommandActionType.ListDirectories:
                    _commandControl = new CatalogCommandListDirectoriesControl(CastedAction.CommandListDirectories);
                    break;
                case CatalogCommandActionType.ListFields:
                    _commandControl = new CatalogCommandListFieldsControl(CastedAction.CommandListFields);
                    break;
                case CatalogCommandActionType.ListItems:
                    _commandControl = new CatalogCommandListItemsControl(CastedAction.CommandListItems);
                    break;
                case CatalogCommandActionType.RenameDirectory:
                    _commandControl = new CatalogCommandRenameDirectoryControl(CastedAction.CommandRenameDirectory);
                    break;
                case CatalogCommandActionType.CreateDirectory:
                    _commandControl = new CatalogCommandCreateDirectoryControl(CastedAction.CommandCreateDirectory);
                    break;
                case CatalogCommandActionType.MoveDirectory:
                    _commandControl = new CatalogCommandMoveDirectoryControl(CastedAction.CommandMoveDirectory);
                    break;
                case CatalogCommandActionType.DeleteDirectory:
                    _commandControl = new CatalogCommandDeleteDirectoryControl(CastedAction.CommandDeleteDirectory);
                    break;
                case CatalogCommandActionType.MoveItem:
                    _commandControl = new CatalogCommandMoveItemControl(CastedAction.CommandMoveItem);
                    break;
                case CatalogCommandActionType.RenameItem:
                    _commandControl = new CatalogCommandRenameItemControl(CastedAction.CommandRenameItem);
                    break;
                case CatalogCommandActionType.DeleteItem:
                    _commandControl = new CatalogCommandDeleteItemControl(CastedAction.CommandDeleteItem);
                    break;
                case CatalogCommandActionType.DeleteFields:
                    _commandControl = new CatalogCommandDeleteFieldsControl(CastedAction.CommandDeleteFields);
                    break;
                case CatalogCommandActionType.SetMetric:
                    _commandControl = new CatalogCommandSetMetricValueControl(CastedAction.CommandSetMetricValue);
                    break;
                case CatalogCommandActionType.GetMetric:
                    _commandControl = new CatalogCommandGetMetricValueControl(CastedAction.CommandGetMetricValue);
                    break;
                case CatalogCommandActionType.IncrementMetric:
                    _commandControl = new CatalogCommandIncrementMetricControl(CastedAction.CommandIncrementMetric);
                    break;
                case CatalogCommandActionType.SetState:
                    _commandControl = new CatalogCommandSetStateValueControl(CastedAction.CommandSetStateValue);
                    break;
                case CatalogCommandActionType.GetState:
                    _commandControl = new CatalogCommandGetStateValueControl(CastedAction.CommandGetStateValue);
                    break;
                // Types without a case get no child editor; Apply and GetPropertyChanges then
                // handle only the command type.
                default:
                    _commandControl = null;
                    break;
            }

            if (_commandControl != null)
            {
                // The child is added to the grid before it gets the container and shows its
                // properties.
                WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
                _commandControl.SetActionContainer(Container);
                _commandControl.ShowProperties();

                // Watching starts only after ShowProperties, so filling in the initial values does
                // not register as a user change.
                _commandControl.Watch(RaisePropertyChanged);
            }

            // Runs even when no child was built, so the container also shrinks after a control is
            // removed.
            Container.Resize();
        }

        /// <summary>
        /// Reads and writes the combo box directly, so it reflects the user's current choice rather
        /// than the value saved on the action.
        /// </summary>
        private CatalogCommandActionType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<CatalogCommandActionType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while isRefreshing is set, so a selection change made during a refresh does
            // not rebuild the child editor.
            if (!isRefreshing) LoadCommandControl();
        }
    }
}
