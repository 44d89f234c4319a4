/*
 * Displays an array of computation errors in an items control and copies a single error or all of
 * them to the clipboard. The control's ItemsSource is the only place the errors are stored.
 * SetErrors replaces that source and then re-checks whether the copy-all button should be enabled;
 * the Loaded handler runs the same check for the initial state. Whenever item containers are
 * generated, the border inside the last error's container gets a uniform margin.
 */
namespace Views {
    using System;
    using System.Collections;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Morph.Controls;
    using Morph.CSContracts.Computations;
    using Morph.CSContracts.Util;
    using Morph.Util;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    /// <summary>
    /// Shows computation errors and lets them be copied.
    /// </summary>
    internal sealed partial class ComputationErrorsView : UserControl {

        public ComputationErrorsView() {
            InitializeComponent();
            // The handler is subscribed here so the margin adjustment runs each time containers
            // are regenerated, for example after SetErrors assigns a new source.
            ErrorItemsControl.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            UpdateCopyAllButton();
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e) {
            if (ErrorItemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && !CollectionUtil.IsListNullOrEmpty((IList)GetErrors())) {
                // Finds a Border in the last error's container by a name stored in the resources;
                // a null result leaves the layout as it is.
                Border border = WpfUtil.FindItemControl<Border>(ErrorItemsControl, GetErrors().Last(), ResourceStrings.GetString(-1197661652), true);
                if (border != null) {
                    border.Margin = new Thickness(5d);
                }
            }
        }

        private void CopyErrorButton_Click(object sender, RoutedEventArgs e) {
            // Each per-error button carries its error in Tag, so the copied text is that error's
            // ToString.
            ClipboardHelper.Copy(((ComputationErrorInfo)((ImageButton)sender).Tag).ToString(), this);
        }

        private void CopyAllButton_Click(object sender, RoutedEventArgs e) {
            string text = GetAllErrorsText();
            if (!string.IsNullOrEmpty(text)) {
                ClipboardHelper.Copy(text, this);
            }
        }

        private void UpdateCopyAllButton() {
            WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty((IList)GetErrors()), new UIElement[] { CopyAllButton });
        }

        public string GetAllErrorsText() {
            StringBuilder builder = new StringBuilder();
            ComputationErrorInfo[] errors = GetErrors();
            // Errors are separated by two line breaks, with none after the last one; for example,
            // errors A, B and C give "A", a blank line, "B", a blank line, then "C".
            for (int i = 0; i <= errors.Length - 1; i++) {
                builder.Append(errors[i].ToString());
                if (i < errors.Length - 1) {
                    builder.AppendLine();
                    builder.AppendLine();
                }
            }
            return builder.ToString();
        }

        public ComputationErrorInfo[] GetErrors() {
            // Returns null when the source is unset or is not a ComputationErrorInfo array.
            return ErrorItemsControl.ItemsSource as ComputationErrorInfo[];
        }

        public void SetErrors(ComputationErrorInfo[] errors) {
            ErrorItemsControl.ItemsSource = errors;
            UpdateCopyAllButton();
        }
    }
}
