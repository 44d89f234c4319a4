/*
 * Modal dialog that lists action search results and returns the one the user picks. SelectAction
 * stores the results before the dialog is shown. Window_Loaded then binds them to ActionList.
 * Choosing an item, double-clicking it or pressing Select stores the selection and sets
 * DialogResult to true, which closes the dialog. Select is enabled only while an item is selected.
 */
using Morph.CSContracts;
using Morph.CSContracts.FindActions;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Views
{
    internal partial class ActionSearchDialog : DialogWindowBase
    {
        public ActionSearchDialog()
        {
            InitializeComponent();
        }

        public ActionSearchCollection GetSearchResults()
        {
            return searchResults;
        }

        public void SetSearchResults(ActionSearchCollection results)
        {
            searchResults = results;
        }

        public ActionSearch GetSelectedAction()
        {
            return selectedAction;
        }

        public void SetSelectedAction(ActionSearch action)
        {
            selectedAction = action;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The window is made manually sized and resizable with a grip, whatever sizing the
            // base class or XAML set.
            SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Each activation puts focus back on the selected list item.
            WpfUtil.FocusListBoxItem(ActionList, ActionList.SelectedItem);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding happens on load, so SetSearchResults must be called before the dialog is
            // shown.
            StartFindings();
        }

        private void StartFindings()
        {
            ActionList.ItemsSource = GetSearchResults();
            UpdateSelectButton();
        }

        private void ActionList_ItemChosen(object sender, ObjectEventArgs e)
        {
            SetDialogOnSelectItemResult();
        }

        private void ActionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectButton();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            SetDialogOnSelectItemResult();
        }

        private void ActionListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetDialogOnSelectItemResult();
            // Handled stops the double click from travelling to parent elements after the dialog
            // has closed.
            e.Handled = true;
        }

        private void UpdateSelectButton()
        {
            WpfUtil.EnableControls(ActionList.SelectedItem != null, SelectButton);
        }

        private void SetDialogOnSelectItemResult()
        {
            // With nothing selected the call does nothing and the dialog stays open.
            if (ActionList.SelectedItem != null)
            {
                SetSelectedAction(ActionList.SelectedItem as ActionSearch);
                DialogResult = true;
            }
        }

        public static ActionSearch SelectAction(ActionSearchCollection results, Window owner)
        {
            ActionSearchDialog s = new ActionSearchDialog();
            s.SetSearchResults(results);
            ActionSearchDialog dialog = s;
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            // ShowDialog returns true only when SetDialogOnSelectItemResult ran with a selection.
            // Any other close returns null.
            if (dialog.ShowDialog().Value)
            {
                return dialog.GetSelectedAction();
            }

            return null;
        }

        private ActionSearchCollection searchResults;
        private ActionSearch selectedAction;
    }
}
