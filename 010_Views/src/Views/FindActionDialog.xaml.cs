/*
 * A modal picker that shows an ActionSearchCollection and returns the entry the user chooses.
 * SelectAction is the entry point: it gives the collection to a new dialog, which binds it to the
 * list on Loaded. The OK button is enabled only while an item is selected. OK, double-click or an
 * invoked item stores the selection and closes with a true result, and SelectAction then returns
 * it; any other close returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FindActions;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class FindActionDialog : DialogWindowBase
    {

        private ActionSearchCollection actions;

        private ActionSearch selectedAction;

        public FindActionDialog()
        {
            InitializeComponent();
        }

        public ActionSearchCollection GetActions()
        {
            return actions;
        }

        public void SetActions(ActionSearchCollection b)
        {
            actions = b;
        }

        public ActionSearch GetSelectedAction()
        {
            return selectedAction;
        }

        public void SetSelectedAction(ActionSearch b)
        {
            selectedAction = b;
        }

        protected override void OnInitialized(EventArgs b)
        {
            base.OnInitialized(b);
            // Manual sizing together with the grip lets the user resize freely instead of the
            // window snapping back to its content size.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnActivated(EventArgs b)
        {
            base.OnActivated(b);
            // Runs on every activation, so focus returns to the selected item whenever the window
            // is reactivated.
            WpfUtil.FocusListBoxItem(actionList, actionList.SelectedItem);
        }

        private void OnWindowLoaded(object b, RoutedEventArgs d)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            LoadActions();
        }

        private void LoadActions()
        {
            actionList.ItemsSource = GetActions();
            UpdateButtons();
        }

        private void OnActionInvoked(object b, ObjectEventArgs d)
        {
            AcceptSelection();
        }

        private void OnActionListSelectionChanged(object b, SelectionChangedEventArgs d)
        {
            UpdateButtons();
        }

        private void OnOkClick(object b, RoutedEventArgs d)
        {
            AcceptSelection();
        }

        private void OnActionDoubleClick(object b, MouseButtonEventArgs d)
        {
            AcceptSelection();
            // Marking the event handled stops the double-click from bubbling further once the
            // dialog has accepted.
            d.Handled = true;
        }

        private void UpdateButtons()
        {
            WpfUtil.EnableControls(actionList.SelectedItem != null, okButton);
        }

        private void AcceptSelection()
        {
            // With nothing selected the dialog stays open, so accepting without a choice does
            // nothing.
            if (actionList.SelectedItem != null)
            {
                SetSelectedAction(actionList.SelectedItem as ActionSearch);
                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                DialogResult = true;
            }
        }

        public static ActionSearch SelectAction(ActionSearchCollection b, Window d)
        {
            FindActionDialog dialog = new FindActionDialog();
            dialog.SetActions(b);
            if (d != null)
            {
                dialog.Owner = d;
            }
            // ShowDialog returns a nullable bool; a close without DialogResult set to true yields
            // false here, and the method returns null.
            if (dialog.ShowDialog().Value)
            {
                return dialog.GetSelectedAction();
            }
            return null;
        }
    }
}
