/*
 * Shows a resizable modal dialog for picking a Table from a collection, with optional grouping.
 * The static ShowDialog fills the properties before showing, and window_Loaded passes them to
 * lvwList. OK is enabled only while an item is selected. OK or a double-click accepts the
 * selection. Create closes with a true result and a null SelectedItem, and the caller's ref
 * variable is updated only when the result is true.
 */
using App.Dialogs;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Views;

namespace Morph.ActionCatalog
{
    internal partial class AddActionDialog : DialogWindowBase
    {
        public AddActionDialog()
        {
            InitializeComponent();
        }

        public TableCollection Items { get; set; }
        public Table SelectedItem { get; set; }
        public IList<Group> Groups { get; set; }
        public string SelectedGroupName { get; set; } = string.Empty;

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Set after base.OnInitialized so this resize behaviour replaces whatever the base
            // window applied.
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            // Items, Groups and SelectedItem must be set before the window loads, because the list
            // reads them only here.
            lvwList.Initialize(Items.Cast<Table>().ToList(), Groups, SelectedItem, SelectedGroupName);
            SetAvailabilityOfControls();
        }

        private void lvwList_SelectionChanged(object sender, System.EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void lvwList_ItemDoubleClick(object sender, ObjectEventArgs<int> e)
        {
            Accept();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // A true result with a null item tells the caller that nothing existing was chosen.
            SelectedItem = null;
            DialogResult = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(lvwList.SelectedItem != null, btnOK);
        }

        private void Accept()
        {
            var selectedItem = lvwList.SelectedItem;
            // Without a selection nothing happens and the dialog stays open.
            if (selectedItem != null)
            {
                SelectedItem = selectedItem;
                DialogResult = true;
            }
        }

		public static bool ShowDialog(TableCollection items, ref Table selectedItem, IList<Group> groups, string selectedGroupName, Window owner = null)
		{
			var dlg = new AddActionDialog()
			{
				Items = items,
				SelectedItem = selectedItem,
				Groups = groups,
                SelectedGroupName = selectedGroupName,
				Owner = owner ?? Global.MainWindow
			};

			// After the modal window closes, closing without setting DialogResult yields false, so
			// Value does not throw.
			var result = dlg.ShowDialog().Value;
			if (result)
			{
				// The ref argument is overwritten only on a true result, possibly with null from
				// Create.
				selectedItem = dlg.SelectedItem;
			}
			return result;
		}
    }
}
