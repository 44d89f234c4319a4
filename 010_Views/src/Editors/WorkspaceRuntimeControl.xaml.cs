/*
 * A vertical panel that offers one button per action kind plus an import button. Clicking an
 * action button creates an instance of that action type and adds it to the selected workspace at
 * its drop point. The import button adds a load action. IsLoaded reports whether PopulateActions
 * has filled the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;

namespace Editors
{
    internal sealed class WorkspaceRuntimeControl : StackPanel
    {
        public WorkspaceRuntimeControl()
        {
            Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Hides FrameworkElement.IsLoaded with a method. It becomes true after the first
        /// PopulateActions and is never reset.
        /// </summary>
        public new bool IsLoaded()
        {
            return _hasContents;
        }

        private void SetHasContents(bool value)
        {
            _hasContents = value;
        }

        public void PopulateActions(List<ActionInfo> actionInfoList)
        {
            // Clearing first lets repeated calls replace the buttons instead of adding more.
            Children.Clear();
            // Create one button for each kind of action designer
            foreach (var ard in actionInfoList)
            {
                // The ActionInfo is stored in Tag so the click handler can find which action type
                // to create.
                var btn = ControlFactory.CreateBrowseMagnifierOptionalLabelButton(
                    image: ard.Image,
                    label: ard.DisplayName,
                    miniHelp: ard.MiniHelp,
                    margin: new Thickness(0, 5, 0, 0),
                    padding: new Thickness(3),
                    horiz: HorizontalAlignment.Left,
                    vert: VerticalAlignment.Center,
                    tag: ard,
                    onClick: OnAactionRuntimeDescriptionClick);
                Children.Add(btn);
            }

            var btnImport = ControlFactory.CreateImportButton(
                action: Localizer.Localize("Runtime"),
                width: 90,
                height: 24,
                margin: new Thickness(0, 15, 0, 0),
                padding: null,
                horiz: HorizontalAlignment.Center,
                vert: VerticalAlignment.Center,
                onClick: OnImportClick);
            // The factory received a null padding, so the padding is set afterwards.
            btnImport.Padding = new Thickness(3);
            Children.Add(btnImport);
            SetHasContents(true);
        }

        private void OnAactionRuntimeDescriptionClick(object sender, RoutedEventArgs e)
        {
            Morph.Global.WorkflowAppControl.HideStartScreen(true);
            // The action type must have a public parameterless constructor and derive from
            // ActionBase, otherwise creation or the cast throws.
            ActionBase ab = (ActionBase)Activator.CreateInstance(((ActionInfo)((Button)sender).Tag).GetActionType());
            Morph.Global.WorkArea.AddTableToSelectedWorkspace(ab, ActionVisualState.GetDropPoint(Morph.Global.WorkArea.SelectedWorkspace, null), null, true, false);
        }

        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            Morph.Global.WorkArea.AddAction(false, nameof(Morph), "Load ExecutionUnit");
        }

        private bool _hasContents;
    }
}
