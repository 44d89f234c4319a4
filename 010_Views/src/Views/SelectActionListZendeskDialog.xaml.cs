/*
 * Shows a list of actions in a resizable modal dialog and returns the one the user picks.
 * SelectAction is the entry point: it clears any override cursor, gives the list to a new dialog
 * and shows it modally. RefreshDialog fills the list view from Actions and enables OK only while
 * SelectedAction yields an action. OK, a double click, or Enter with a row selected sets
 * DialogResult to true, which closes the dialog; SelectAction then reads the choice through
 * SelectedAction. Window position, size and list layout are read from configuration when the
 * dialog initializes and written back when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Action.Worksheet;
using Morph.CSContracts.Util;
using Morph.Global;
using Morph.Workflow;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for SelectActionListZendeskDialog.xaml.
    /// <para>Note, the dialog result is a simple return of true or not based upon whether the 
    /// user has pressed "OK"</para>
    /// </summary>
    internal sealed partial class SelectActionDialog : DialogWindowBase
    {
        /// <summary>
        /// Backing list for Actions. It starts empty rather than null, and SelectAction replaces it
        /// with the caller's list before the dialog is shown.
        /// </summary>
        private List<ActionBase> _actions = new List<ActionBase>();
        public List<ActionBase> Actions
        {
            get { return _actions; }
            private set { _actions = value; }
        }
        // --------------------------------------------------------------------------------
        #region Construction and handling methods

        public SelectActionDialog()
        {
            InitializeComponent();
            // Binds the list view to SelectActionListItem rows before any column is added. Each
            // column below names an item property and gets a pixel width: 350, 100, 100 and 190.
            this._actionListView.InitializeSelectActionListView(typeof(SelectActionListItem));
            this._actionListView.AddGridViewColumn(SelectActionListItem.CnDisplayName, SelectActionListItem.CnDisplayName, 350);
            this._actionListView.AddGridViewColumn(SelectActionListItem.CnTableName, SelectActionListItem.CnTableName, 100);
            this._actionListView.AddGridViewColumn(SelectActionListItem.CnModuleName, SelectActionListItem.CnModuleName, 100);
            this._actionListView.AddGridViewColumn(SelectActionListItem.CnNote, SelectActionListItem.CnNote, 190);
            this._actionListView.AddSortColumn(SelectActionListItem.CnDisplayName);
            // A selection change re-checks whether OK may be enabled, and a double click accepts
            // at once.
            this._actionListView.OnItemSelectionChanged += ActionListView_OnItemSelectionChanged;
            this._actionListView.OnItemDoubleClick += ActionListView_OnItemDoubleClick;
        }
        
        /// <summary>
        /// Runs after the XAML has been applied, so the resize settings and restored geometry set
        /// here take precedence over the markup.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Important: Set these so the user can manually resize the dialog box:
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            // Manual stops the window from resizing itself to its content, which would discard the
            // width and height restored just below.
            this.SizeToContent = SizeToContent.Manual;

            // Read the dialog location from the configuration file:
            RestoreDialogConfiguration();
        }
        
        /// <summary>
        /// Geometry is saved before base.OnClosing raises the Closing event, so it is stored even
        /// if a Closing handler cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Save the dialog location to the configuration file:
            StoreDialogConfiguration();

            base.OnClosing(e);
        }
        
        /// <summary>
        /// Routed-event handler. The rows are rebuilt before the OK state is computed, because that
        /// state depends on the selection in the freshly filled list.
        /// </summary>
        private void RefreshDialog(object sender, RoutedEventArgs e)
        {
            RefreshActionList(Actions);
            RefreshButtonServiceState();
        }
        
        /// <summary>
        /// Builds one row per action and passes the complete set to the list view in a single call.
        /// A null or empty list produces an empty view.
        /// </summary>
        private void RefreshActionList(List<ActionBase> actions)
        {
            List<SelectActionListItem> listItems = new List<SelectActionListItem>();

            if (!CollectionUtil.IsListNullOrEmpty(actions))
            {
                foreach (ActionBase action in actions)
                {
                    String displayImageSource = ActionDisplayNames.GetDisplayImageSource(action);
                    String displayName = action.LongDisplayName;
                    String tableName = action.Table?.Name;
                    // Table and Module can be null, and ?. then passes null into the row instead
                    // of throwing. In the note below, "\r\n" is replaced before a lone "\r" or
                    // "\n", so a Windows line break becomes one space: "a\r\nb" gives "a b".
                    String moduleName = action.Module?.Name;
                    // Adapt the description to a single line for the table view
                    String note = action.Note.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

                    SelectActionListItem item = new SelectActionListItem(displayImageSource, displayName, tableName, 
                        moduleName, note, action);

                    listItems.Add(item);
                }
            }

            this._actionListView.RefreshListViewContent(listItems);
        }

        private void RefreshButtonServiceState()
        {
            // OK stays disabled while no single selected row yields an action.
            WpfUtil.EnableControls(SelectedAction() != null, OkButton);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            DialogResult = true;
        }

        private void ActionListView_OnItemSelectionChanged()
        {
            RefreshButtonServiceState();
        }

        private void ActionListView_OnItemDoubleClick(Int32 selectedIndex)
        {
            // The index is not used here; SelectAction reads the current selection after the
            // dialog closes.
            DialogResult = true;
        }
        
        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            // Enter with nothing selected leaves the dialog open.
            if (e.Key == Key.Enter && SelectedAction() != null)
                DialogResult = true;
        }

        #endregion
        // --------------------------------------------------------------------------------
        #region Configuration methods

        public ActionBase SelectedAction()
        {
            // Returns null when SingleSelectedItem yields nothing or an object that is not a
            // SelectActionListItem.
            var item = this._actionListView.SingleSelectedItem() as SelectActionListItem;
            if (item != null)
                return item.Action;
            else
                return null;
        }

        private void RestoreDialogConfiguration()
        {
            // Restore and store both use this one configuration entry, so the window geometry and
            // the list layout round-trip between sessions.
            var config = Configuration.SelectActionDialogConfiguration;
            ConfigurationUtil.ReadWindowLocationAndSize(this, config.GetWindowSettings());
            LayoutStore.RestoreLayout(this._actionListView, config.GetListViewSettings());
        }
        
        private void StoreDialogConfiguration()
        {
            var config = Configuration.SelectActionDialogConfiguration;
            ConfigurationUtil.SaveWindowLocationAndSize(this, config.GetWindowSettings());
            LayoutStore.StoreLayout(this._actionListView, config.GetListViewSettings());
        }

        #endregion
        // --------------------------------------------------------------------------------
        #region External API methods

        public static ActionBase SelectAction(List<ActionBase> actions, Window owner)
        {
            // Resets the cursor to the default pointer while the modal dialog is shown.
            System.Windows.Input.Mouse.OverrideCursor = null;
            SelectActionDialog dlg = new SelectActionDialog();
            dlg.Owner = owner;
            // Set before ShowDialog, because RefreshDialog builds the rows from Actions.
            dlg.Actions = actions;

            // A false or null result counts as cancelled, and the caller gets null.
            Boolean success = dlg.ShowDialog().GetValueOrDefault();
            if (!success)
                return null;
            
            // The dialog is closed, but its list view still holds the selection, so it can be read
            // here.
            return dlg.SelectedAction();
        }

        #endregion
    }
}
