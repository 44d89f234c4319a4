/*
 * Shows a modal list from which the user picks one entry, and returns either the chosen object or
 * its position. PickItem and PickIndex create the dialog, store the items and one starting choice
 * through the setters, set the title, optionally call SearchFor, and then show the dialog. When
 * the window loads, UpdateView binds the items to the list box and preselects an entry, trying the
 * object first and the position second. UpdateButtons enables OK only while an entry is selected.
 * A double-click or OK runs PickIt, which stores the selection and closes the dialog with a true
 * result for the static methods to read.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for SelectionDialog.xaml
    /// </summary>
    internal sealed partial class SelectionDialog : DialogWindowBase
    {
        IEnumerable _items;
        object _pickedObject;
        /// <summary>
        /// Starts at 0, not -1, so a dialog given no object and no position preselects the first
        /// item.
        /// </summary>
        int _pickedIndex;
        
        public SelectionDialog()
        {
            InitializeComponent();
        }

        #region Dialog Data

        public IEnumerable GetItems() { return _items; }

        public void SetItems(IEnumerable items) { _items = items; }

        public object GetSelectedObject() { return _pickedObject; }

        public void SetSelectedObject(object pickedObject) { _pickedObject = pickedObject; }

        public int GetSelectedPosition() { return _pickedIndex; }

        public void SetSelectedPosition(int pickedIndex) { _pickedIndex = pickedIndex; }

        #endregion Dialog Data

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateView();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Runs on every activation, passing the list box and its selected item to the WpfUtil
            // focus helper.
            WpfUtil.FocusListBoxItem(listBox, listBox.SelectedItem);
        }

        private void UpdateView()
        {
            // set the items source for the list box
            listBox.ItemsSource = GetItems();

            // select the appropriate item in the list box:
            if (GetSelectedObject() != null)
            {
                // An object takes precedence over the position, and each static entry point seeds
                // only one of them.
                listBox.SelectedItem = GetSelectedObject();
            }
            else if (GetSelectedPosition() != -1)
            {
                // For example, PickItem with a null item leaves the position at 0, so the first
                // entry is selected. PickIndex with -1 selects nothing, and OK stays disabled.
                listBox.SelectedIndex = GetSelectedPosition();
            }

            UpdateButtons();
        }

        private void listBox_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            PickIt();
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PickIt();
        }

        #endregion Event Handlers

        #region Utility Functions

        private void UpdateButtons()
        {
            WpfUtil.EnableControls(listBox.SelectedItem != null, okButton);
        }

        private void PickIt()
        {
            // With nothing selected, a click or double-click leaves the dialog open and the stored
            // result unchanged.
            if (this.listBox.SelectedItem != null)
            {
                SetSelectedObject(listBox.SelectedItem);
                SetSelectedPosition(listBox.SelectedIndex);
                // Setting DialogResult on a window shown with ShowDialog closes it and makes
                // ShowDialog return true.
                DialogResult = true;
            }
        }

        #endregion Utility Functions

        #region STATIC COMMANDS

        public void SearchFor(string dmp)
        {
            listBox.Configure(false, dmp, null, null);
        }

        public static bool PickItem(IEnumerable items, ref object pickedItem, string attemblbHeader, string title)
        {
            SelectionDialog dlg = new SelectionDialog();
            dlg.SetItems(items);
            dlg.SetSelectedObject(pickedItem);
            dlg.Title = !string.IsNullOrEmpty(title) ? title : WpfUtil.GetApplicationProductName();
            if (!string.IsNullOrEmpty(attemblbHeader))
            {
                // the display member path is appropriate when the items are not string:
                dlg.SearchFor(attemblbHeader);
            }
            // The ref argument changes only when the user confirms. On cancel it keeps the
            // caller's value and the method returns false.
            if (dlg.ShowDialog().Value)
            {
                pickedItem = dlg.GetSelectedObject();
                return true;
            }
            return false;
        }

        public static bool PickIndex(IEnumerable items, ref int pickedIndex, string attemblbHeader, string title)
        {
            SelectionDialog dlg = new SelectionDialog();
            dlg.SetItems(items);
            dlg.SetSelectedPosition(pickedIndex);
            dlg.Title = !string.IsNullOrEmpty(title) ? title : WpfUtil.GetApplicationProductName();
            if (!string.IsNullOrEmpty(attemblbHeader))
            {
                // the display member path is appropriate when the items are not string:
                dlg.SearchFor(attemblbHeader);
            }
            if (dlg.ShowDialog().Value)
            {
                // This is the index the list box reported at the moment the user confirmed.
                pickedIndex = dlg.GetSelectedPosition();
                return true;
            }
            return false;
        }

        #endregion STATIC COMMANDS
    }
}
