/*
 * Shows a list of computation errors and lets the user copy one error or all of them to the
 * clipboard. SetErrors puts the array in errorList.ItemsSource, and GetErrors reads it back, so
 * the list itself is the only store of errors. Each time the errors change, the copy-all button is
 * enabled or disabled. Once item containers are generated, the border of the last error gets a
 * uniform margin of 5.
 */
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    internal sealed partial class ErrorListView : UserControl
    {
        public ErrorListView()
        {
            InitializeComponent();
            // The subscription lets the last item's margin be set again each time the item
            // containers are regenerated.
            errorList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void CustomUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            // StatusChanged also fires for other generator states; before containers exist, no
            // item border can be found.
            if (errorList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                if (!GetErrors().IsListNullOrEmpty())
                {
                    Border itemControl = WpfUtil.FindItemControl<Border>(errorList, GetErrors().Last(), "ErrorBorder", true);
                    if (itemControl is not null)
                    {
                        itemControl.Margin = new Thickness(5d);
                    }
                }
            }
        }

        private void CopyErrorButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the error for its row, and its ToString text is what gets
            // copied.
            ClipboardHelper.Copy(((ComputationErrorInfo)((Morph.Controls.ImageButton)sender).Tag).ToString(), this);
        }

        private void CopyAllButton_Click(object sender, RoutedEventArgs e)
        {
            string computationError = GetAllErrorsText();
            // An empty result, as with no errors, leaves the clipboard unchanged.
            if (!string.IsNullOrEmpty(computationError))
            {
                ClipboardHelper.Copy(computationError, this);
            }
        }

        private void UpdateControls()
        {
            // Copy-all is enabled only when the array is non-null and has at least one error.
            WpfUtil.EnableControls(!GetErrors().IsListNullOrEmpty(), copyAllButton);
        }

        public string GetAllErrorsText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            ComputationErrorInfo[] array = GetErrors();
            // The two AppendLine calls leave one blank line between entries and none after the
            // last; errors A, B and C give A, newline, newline, B, newline, newline, C.
            for (int i = 0; i <= array.Length - 1; i++)
            {
                stringBuilder.Append(array[i]);
                if (i < array.Length - 1)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine();
                }
            }

            return stringBuilder.ToString();
        }

        public ComputationErrorInfo[] GetErrors()
        {
            // The as cast returns null when ItemsSource is unset or is not a ComputationErrorInfo
            // array.
            return errorList.ItemsSource as ComputationErrorInfo[];
        }

        public void SetErrors(ComputationErrorInfo[] value)
        {
            errorList.ItemsSource = value;
            // The button state depends on the array, so it is refreshed after every assignment.
            UpdateControls();
        }
    }
}
