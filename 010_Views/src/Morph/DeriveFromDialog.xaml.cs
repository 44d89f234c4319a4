/*
 * Lets the user pick one Table from a grouped list in a modal, resizable dialog. The caller fills
 * Items, Groups, SelectedItem and SelectedGroupName before the window is shown, which the static
 * ShowDialog does in one step. When the window loads, those values go into the list control, and
 * every selection change then re-evaluates the OK button. A double-click or OK stores the list's
 * Table in SelectedItem and closes with a true result, which ShowDialog writes back to the caller
 * through its ref argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

using Editors;

using Morph.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;


namespace Morph
{
    /// <summary>
    /// Interaction logic for DeriveFromDialog.xaml
    /// </summary>
    internal partial class DeriveFromDialog : DialogWindowBase
    {
        public DeriveFromDialog()
        {
            InitializeComponent();
        }

        public string SelectedGroupName { get; set; } = string.Empty;

        public List<Table> Items
        {
            get;
            set;
        }

        public Table SelectedItem
        {
            get;
            set;
        }

        public IList<Group> Groups
        {
            get;
            set;
        }

        #region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Once initialization is done, the window switches to manual sizing with a grip, so it
            // can be resized and no longer shrinks to fit its content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            // Items has to be set before the window loads; each element is cast to ModelObject
            // because that is what the list control takes.
            lvwList.Initialize(Items.Cast<ModelObject>().ToList(), Groups, SelectedItem, SelectedGroupName);

            SetAvailabilityOfControls();
        }
        #endregion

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
            // OK is enabled only while the list has a selection, and this runs again on every
            // selection change.
            btnOK.IsEnabled = lvwList.SelectedItem != null;
        }

        private void Accept()
        {
            // A selection that is not a Table stores nothing and leaves the dialog open.
            if (lvwList.SelectedItem is Table proc)
            {
                SelectedItem = proc;

                base.DialogResult = true;
            }
        }

        public static bool ShowDialog(List<Table> items, ref Table selectedItem, IList<Group> groups, string selectedGroupName, Window? owner = null)
        {
            var dlg = new DeriveFromDialog
            {
                Items = items,
                SelectedItem = selectedItem,
                Groups = groups,
                SelectedGroupName = selectedGroupName,
                Owner = owner ?? Global.MainWindow
            };
            bool res = dlg.ShowDialog().Value;

            // On cancel the caller's ref variable keeps the value it came in with.
            if (res)
            {
                selectedItem = dlg.SelectedItem;
            }

            return res;
        }
    }
}
