/*
 * Sidebar panel for the current module: a tab control with parameters and dependencies tabs, plus
 * a note editor. The selected tab index is kept in a static property, so a new panel opens on the
 * tab last chosen in any instance. Tab switches pass through AllowSelectionChange, which only
 * guards unsaved parameter edits while the parameters tab is current. Apply and Revert delegate to
 * the parameters control under that same condition.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Workflow.WorkArea.Sidebar
{
    /// <summary>
    /// Interaction logic for ModuleOverviewControl.xaml
    /// </summary>
    internal partial class ModuleOverviewControl : WorkAreaPanelBase
    {
        public ModuleOverviewControl()
        {
            InitializeComponent();

            // The saved index is restored before the CurrentChanging handler is attached, so
            // restoring it does not trigger the unsaved-changes check.
            this.tabControl.SelectedIndex = SelectedTabIndex;
            this.tabControl.Items.CurrentChanging += this.tabItems_CurrentChanging;
        }

        #region Properties

        public static int SelectedTabIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Non-cancellable changes pass without a check. If AllowSelectionChange returns false, the
        /// change is cancelled and SelectedItem is reset to the view's CurrentItem, which is still
        /// the old tab. Focus moves to the selected tab whether or not the change was allowed.
        /// </summary>
        private void tabItems_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            if (!e.IsCancelable)
            {
                return;
            }

            bool? allowCurrentChange = this.AllowSelectionChange(false);
            var cv = (System.ComponentModel.ICollectionView)sender;
            if (allowCurrentChange == false)
            {
                e.Cancel = true;
                this.tabControl.SelectedItem = cv.CurrentItem;
                cv.Refresh();
            }
            this.tabControl.FocusSelectedItem();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedTabIndex = this.tabControl.SelectedIndex;
        }
        #endregion

        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            // The undo entry records the module's old and new note before the new note is
            // assigned.
            UndoRedoManager.Push(new ObjectDescriptionItem(this.GetModule(), this.GetModule().Note, this.ctlNote.Note));

            this.GetModule().Note = this.ctlNote.Note;
        }

        public override void Refresh()
        {
            // With no module, Refresh leaves all child controls unchanged.
            if (this.GetModule() != null)
            {
                this.ctlNote.Note = this.GetModule().Note;
                this.ctlParameters.Refresh(this.GetModule());
                this.ctlDependencies.UpdateDependencies();
            }
        }

        public void ShowDependencies()
        {
            this.tabControl.SelectedItem = this.tbiDependencies;
        }

        public bool IsParametersControlShown
        {
            // Uses the items view's CurrentItem, the same value the CurrentChanging guard works
            // with.
            get { return this.tabControl.Items.CurrentItem == this.tbiParameters; }
        }

        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            if (this.IsParametersControlShown && this.ctlParameters.HasPropertyChanges)
            {
                return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
            }
            else
            {
                return null;
            }
        }

        public override bool Apply()
        {
            if (this.IsParametersControlShown)
            {
                bool? result = this.ctlParameters.Apply();
                // A null result from the parameters control counts as success, and only false
                // fails.
                return result != false;
            }

            return true;
        }


        public override void Revert(bool showProperties = true)
        {
            if (this.IsParametersControlShown)
            {
                this.ctlParameters.Revert(showProperties);
            }
        }

        public override void SetInitialFocus()
        {
            this.tbiParameters.Focus();
        }

        public override bool HasLineAtBottom
        {
            get
            {
                return true;
            }
        }
    }
}
