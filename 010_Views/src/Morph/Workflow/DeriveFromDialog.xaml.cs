using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Workflow
{
    /// <summary>
    /// A Dialog showing a list of Tables, with the ability to select one.
    /// </summary>
    internal partial class DeriveFromDialog : DialogWindowBase
    {
        /// <summary>
        /// The name of the preselected Group in which the selected table exists.
        /// </summary>
        public string SelectedGroupName { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of DeriveFromDialog
        /// </summary>
        public DeriveFromDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the list of all tables.
        /// </summary>
        /// <returns>A list of tables.</returns>
        public List<Table> Items { get; set; }

        /// <summary>
        /// Gets or sets the selected Table.
        /// </summary>
        /// <returns>A Table.</returns>
        public Table SelectedItem { get; set; }

        /// <summary>
        /// Gets or sets the list of Groups.
        /// </summary>
        /// <returns>A list of Groups.</returns>
        public IList<Group> Groups { get; set; }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        /// <param name="e">System.EventArgs, Event data for the event. </param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The dialog can be resized with a grip. Manual sizing keeps the window's size from
            // following its content.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Items, Groups and the preselection must be set before the window loads, and a null
            // Items throws here. ToList hands the table list a new list, not the caller's.
            lvwList.Initialize(Items.Cast<Table>().ToList(), Groups, SelectedItem, SelectedGroupName);
            SetAvailabilityOfControls();
        }

        private void lvwList_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void lvwList_ItemDoubleClick(object sender, ObjectEventArgs<int> e)
        {
            Accept();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void SetAvailabilityOfControls()
        {
            // OK is enabled only while a table is selected.
            btnOK.IsEnabled = (null != lvwList.SelectedItem);
        }

        /// <summary>
        /// Double-click reaches this without going through the OK button, so an empty selection is
        /// checked here too. In that case the dialog stays open. Setting DialogResult closes it.
        /// </summary>
        private void Accept()
        {
            Table selectedTable = lvwList.SelectedItem;
            if (selectedTable != null)
            {
                this.SelectedItem = selectedTable;
                DialogResult = true;
            }
        }
        
        /// <summary>
        /// Shows a dialog within which the user can select a Table.
        /// </summary>
        /// <param name="items">The list of tables to select from.</param>
        /// <param name="selectedItem">The selected Table.</param>
        /// <param name="groups">The list of Groups</param>
        /// <param name="selectedGroupName">The preselected Group.</param>
        /// <param name="owner">
        /// The Window that owns this dialog.
        /// </param>
        /// <returns>
        /// True if the form is OK, otherwise False.
        /// </returns>
        public static bool ShowDialog(List<Table> items, ref Table selectedItem, IList<Group> groups, string selectedGroupName, Window owner = null)
        {
            var dlg = new DeriveFromDialog();

            dlg.Items = items;
            dlg.SelectedItem = selectedItem;
            dlg.Groups = groups;
            dlg.SelectedGroupName = selectedGroupName;

            dlg.Owner = owner ?? Global.MainWindow;

            // Cancel or closing the window gives false, so this cast sees either true or false.
            var result = (bool)dlg.ShowDialog();
            if (result)
            {
                selectedItem = dlg.SelectedItem;
            }
            return result;
        }
    }
}
