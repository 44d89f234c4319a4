/*
 * Presents a module's note, parameters, dependencies and actions as tabs and routes the
 * DetailControl Apply, Revert and selection-change checks to the tab currently shown. Leaving the
 * Parameters or Actions tab with unapplied edits asks through ApplyRevertDialog, and an explicit
 * false answer cancels the switch. The selected tab index is static, so a new instance reopens the
 * same tab.
 */
#region

using System.ComponentModel;
using System.Windows.Controls;
using Morph.Controls.ModuleActions;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Editors;

#endregion

namespace Morph.Controls
{
    /// <summary>
    ///     Code behind of ModuleOverviewControl.xaml.
    /// </summary>
    internal partial class ModuleOverviewControl : DetailControl
    {
        public ModuleOverviewControl()
        {
            InitializeComponent();
            
            tabControl.SelectedIndex = SelectedTabIndex;
            tabControl.Items.CurrentChanging += tabItems_CurrentChanging;
        }

        public static int SelectedTabIndex { get; set; }

        /// <summary>
        /// Changes that cannot be cancelled pass through untouched; otherwise only an explicit
        /// false from AllowSelectionChange blocks the switch, while null (nothing pending) and true
        /// allow it.
        /// </summary>
        private void tabItems_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            if (!e.IsCancelable)
            {
                return;
            }

            var selectionAllowed = AllowSelectionChange(false);

            var collectionView = (ICollectionView) sender;

            if (selectionAllowed == false)
            {
                e.Cancel = true;
                // Puts SelectedItem back on the tab being left and refreshes the view so the old
                // tab appears selected again.
                tabControl.SelectedItem = collectionView.CurrentItem;
                collectionView.Refresh();
            }

            tabControl.FocusSelectedItem();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedTabIndex = tabControl.SelectedIndex;
        }

        /// <summary>
        /// The undo entry captures the old note before the module's note is overwritten.
        /// </summary>
        private void ctlNote_NoteChanged(object sender, ValueChangingEventArgs e)
        {
            UndoManager.Add(new NoteChange(GetModule(), GetModule().Note, ctlNote.Note));
            GetModule().Note = ctlNote.Note;
        }

        /// <summary>
        /// Does nothing when no module is set.
        /// </summary>
        public override void Refresh()
        {
            if (GetModule() != null)
            {
                ctlNote.Note = GetModule().Note;
                ctlParameters.Refresh(GetModule());
                ctlDependencies.Refresh();
                ctlActions.Refresh();
            }
        }

        /// <summary>
        ///     Select Dependencies tab.
        /// </summary>
        public void ShowDependencies()
        {
            tabControl.SelectedItem = tbiDependencies;
        }

        /// <summary>
        /// Uses Items.CurrentItem, so during CurrentChanging this still refers to the tab being
        /// left.
        /// </summary>
        public bool IsParametersControlShown
        {
            get { return tabControl.Items.CurrentItem == tbiParameters; }
        }

        public bool IsActionsControlShown
        {
            get { return tabControl.Items.CurrentItem == tbiActions; }
        }

        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            if ((IsParametersControlShown && ctlParameters.HasPropertyChanges)
                || (IsActionsControlShown && ctlActions.HasPropertyChanges))
            {
                return ApplyRevertDialog.ConfirmChanges(this, showPropertiesOnRevert);
            }

            return null;
        }

        /// <summary>
        /// Applies only the shown tab's edits; any other tab reports success.
        /// </summary>
        public override bool Apply()
        {
            if (IsParametersControlShown)
            {
                return ctlParameters.Apply();
            }

            if (IsActionsControlShown)
            {
                return ctlActions.Apply();
            }

            return true;
        }

        /// <summary>
        /// showProperties is forwarded only to the parameters control.
        /// </summary>
        public override void Revert(bool showProperties = true)
        {
            if (IsParametersControlShown)
            {
                ctlParameters.Revert(showProperties);
                return;
            }

            if (IsActionsControlShown)
            {
                ctlActions.Revert();
                return;
            }
        }

        public override bool HasLineAtBottom
        {
            get { return true; }
        }
    }
}
