/*
 * Shows a caller's list of ParameterChange items in a modal, resizable dialog. ShowTableDialog
 * stores the list before showing, and the Loaded handler binds it to TableList, so items must be
 * set before the window loads. It returns true only when OK set DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class TableSelectDialog
        : DialogWindowBase
    {
        private List<ParameterChange> _columnsWindows;

        public TableSelectDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public List<ParameterChange> GetItems()
        {
            return _columnsWindows;
        }

        public void SetItems(List<ParameterChange> items)
        {
            _columnsWindows = items;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Set after base.OnInitialized so these values are the ones the window keeps.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void OnLoaded(object sender, System.EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            TableList.ItemsSource = GetItems();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window also closes it.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }

        public static bool ShowTableDialog(List<ParameterChange> items)
        {
            var expected = true;
            var dialog = new TableSelectDialog();
            dialog.SetItems(items);
            // ShowDialog returns a nullable bool, so both false and null give false here.
            return dialog.ShowDialog() == expected;
        }
    }
}
