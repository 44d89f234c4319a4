using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// A dialog with a list of tables. The user can select a single item.
    /// </summary>
    internal sealed partial class TableSelectionDialog : DialogWindowBase
    {
        #region Public Methods

        public TableSelectionDialog()
        {
            InitializeComponent();
        }

        public List<Table> GetTables()
        {
            return _listOfTables;
        }

        public void SetTables(List<Table> listOfTables)
        {
            _listOfTables = listOfTables;
        }

        public Table GetSelectedTable()
        {
            return _selectedTable;
        }

        public void SetSelectedTable(Table selectedTable)
        {
            _selectedTable = selectedTable;
        }

        public IList<Group> GetGroups()
        {
            return _grouping;
        }

        public void SetGroups(IList<Group> value)
        {
            _grouping = value;
        }

        public string GetSearchName()
        {
            return _itemsAreOfDescription;
        }

        public void SetSearchName(string value)
        {
            _itemsAreOfDescription = value;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <param name="e">Event data / args</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // These are set after base.OnInitialized, so they override any values given in XAML.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// The window has been loaded
        /// </summary>
        /// <param name="sender">Window</param>
        /// <param name="e">Event data / args</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Tables, groups, selection and search name are read only here, so all must be set
            // before the window is shown. A null table list makes Cast throw.
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            //a. Update UI
            objectBrowser.LoadObjects(GetTables().Cast<ModelObject>().ToList(), GetGroups(), GetSelectedTable(), GetSearchName());
            // Sets the OK state from the selection the browser starts with.
            TriggerOkButtonEnableState();
        }

        /// <summary>
        /// Selection changed in the <see cref="ObjectBrowser"/>.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Data.</param>
        private void OnObjectBrowserChanged(object sender, EventArgs e)
        {
            TriggerOkButtonEnableState();
        }

        /// <summary>
        /// An item was activated in the <see cref="ObjectBrowser"/>.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Data.</param>
        private void OnObjectBrowserItemActivated(object sender, ObjectEventArgs<int> e)
        {                        
            // Activating an item takes the same path as OK, so a selection that is not a Table
            // leaves the dialog open.
            TriggerOkButtonAction();
        }
        
        /// <summary>
        /// Clicking on OK button
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event data / args</param>
        private void HandleOk(object sender, RoutedEventArgs e)
        {
            TriggerOkButtonAction();
        }

        /// <summary>
        /// Trigger OK button's action
        /// </summary>
        private void TriggerOkButtonAction()
        {
            Table selectedTable = objectBrowser.GetSelectedObject() as Table;

            // Setting DialogResult closes the dialog. Any other selection keeps it open and leaves
            // _selectedTable as it was.
            if (selectedTable != null)
            {
                SetSelectedTable(selectedTable);
                DialogResult = true;
            }
        }

        /// <summary>
        /// Trigger the state of the OK button
        /// </summary>
        private void TriggerOkButtonEnableState()
        {
            // OK is enabled for any selected object, even one that TriggerOkButtonAction then
            // ignores because it is not a Table.
            okButton.IsEnabled = (objectBrowser.GetSelectedObject() != null);
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Starter method for a selector
        /// </summary>
        /// <param name="listOfTables">List of tables</param>
        /// <param name="selectedTable">Ouptut : Selected table</param>
        /// <returns>True if a selection is made by the user.</returns>
        public static bool SelectTable(List<Table> listOfTables, ref Table selectedTable, IList<Group> grouping, string itemsAreOfDescription, Window owner)
        {
            TableSelectionDialog newInstance = new TableSelectionDialog();
            newInstance.SetTables(listOfTables);
            newInstance.SetSelectedTable(selectedTable);
            newInstance.SetGroups(grouping);
            newInstance.SetSearchName(itemsAreOfDescription);
            // A null owner falls back to the main window.
            newInstance.Owner = owner ?? AppContext.GetMainWindow();

            TableSelectionDialog form = newInstance;
            // Cancel is marked IsCancel, so Cancel and closing the window both give false here.
            bool result = form.ShowDialog().Value;

            if (result)
            {
                // selectedTable is overwritten only when the user confirms. Otherwise the caller's
                // value stays as passed.
                selectedTable = form.GetSelectedTable();
            }

            return result;
        }

        #endregion

        #region Fields

        private List<Table> _listOfTables;
        private Table _selectedTable;
        private System.Collections.Generic.IList<Group> _grouping;
        private string _itemsAreOfDescription = string.Empty;

        #endregion
    }
}
