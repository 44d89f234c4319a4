/*
 * Lets the user choose a file-import action type, create an instance of it, set up its input file
 * and add it to the selected workspace. OnLoaded fills the selector. Activating an entry, or
 * calling AddActionToWorkspace while nothing is open, runs OpenSelectedAction. That method swaps
 * the selection grid for the configuration grid and stores the new action in selectedAction. The
 * Back button swaps the grids back and clears the field. Both transitions raise OnStateChanged, so
 * the host can reread GetDescription.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ActionRunPage.xaml
    /// </summary>
    internal sealed partial class ActionRunPage : NotifyingUserControl
    {
        #region Private fields

        /// <summary>
        /// Null while the selection grid is showing and set between OpenSelectedAction and
        /// ReturnToSelection; GetDescription and AddActionToWorkspace branch on it.
        /// </summary>
        private ActionBase? selectedAction = null;

        #endregion

        #region Constructors

        public ActionRunPage() => InitializeComponent();

        #endregion

        #region Initial Setup

        public override void OnLoaded()
        {
            ActionTypePage.PopulateActionTypes(this.ActionSelector, ActionRegistry.GetFileImportActions());
        }

        #endregion

        #region UI Events

        private void ActionSelector_ActionActivated(object sender, EventArgs e) => OpenSelectedAction();

        private void OpenSelectedAction()
        {
            // With no type chosen, an error is shown and the page stays on the selection grid with
            // selectedAction unchanged.
            if (this.ActionSelector.GetSelectedActionType() == null)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548665622), this);
                return;
            }

            // we set the editcontrol area to visible
            WpfUtil.SetVisibility(false, this.SelectionGrid);
            WpfUtil.SetVisibility(true, this.ConfigurationGrid);
            // Built through the selected item type's parameterless constructor; the cast requires
            // that type to derive from ActionBase.
            this.selectedAction = (ActionBase)Activator.CreateInstance(this.ActionSelector.GetSelectedActionType().GetItemType())!;
            this.selectedAction.AutoStatus = ActionRegistry.IsInSpecialGroup(this.ActionSelector.GetSelectedActionType());

            if (this.selectedAction is IActionWithInputFile inputFileAction)
            {
                // Single mode is set before the definition reaches the host, so the host receives
                // it already in that mode.
                inputFileAction.InputFileDefinition.Mode = InputFileDefinitionMode.Single;
                this.InputFileHost.SetDefinition(inputFileAction.InputFileDefinition);
                this.InputFileHost.SetSearchExtensions(inputFileAction.SearchExtensions);
            }

            // Runs for every action, including ones without an input file.
            this.InputFileHost.InitializeFolderPath();

            OnStateChanged(EventArgs.Empty);
        }

        private void ReturnToSelection()
        {
            // we set the editcontrol area to default
            WpfUtil.SetVisibility(true, this.SelectionGrid);
            WpfUtil.SetVisibility(false, this.ConfigurationGrid);
            this.selectedAction = null;
            OnStateChanged(EventArgs.Empty);
        }

        private void ActionSelector_SelectionChanged(object sender, EventArgs e)
        {
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e) => ReturnToSelection();

        #endregion

        #region NotifyingUserControl Implementation

        public override string GetDescription() => this.selectedAction != null
            ? ResourceStrings.ResolveString(548667341)
            : ResourceStrings.ResolveString(548667386);

        /// <summary>
        /// Returns true only when an action is open and its input source validates; otherwise
        /// nothing is added.
        /// </summary>
        public bool AddActionToWorkspace()
        {
            if (this.selectedAction != null)
            {
                if (this.InputFileHost.ValidateSource())
                {
                    Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase> { this.selectedAction }, null, null, true, true, null);
                    return true;
                }
            }
            else
            {
                // With nothing open, this behaves like activating the selector and still returns
                // false, so the caller does not treat anything as added.
                OpenSelectedAction();
            }
            return false;
        }

        #endregion
    }
}
