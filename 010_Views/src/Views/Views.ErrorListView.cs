/*
 * Shows the computation errors passed to SetErrors, with a copy button for each error and a
 * copy-all button enabled only when the list is non-empty. When the item containers are generated,
 * a named Border on the last error gets a margin of 5 on every side. GetErrorsText joins the
 * errors with a blank line between entries.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using static Morph.CSContracts.Util.WpfUtil;
using static Morph.Util.ClipboardHelper;
using jo = Morph.CSContracts;
using System.Collections;
using System.Linq;
using Morph.Controls;

namespace Views {
    internal sealed partial class ErrorListView : System.Windows.Controls.UserControl {
        public ErrorListView() {
            this.InitializeComponent();
            // Runs on every generator status change. The lookup is attempted only once the
            // containers exist and the list is non-empty.
            errorItems.ItemContainerGenerator.StatusChanged += (b, d) => {
                if (errorItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && !CollectionUtil.IsListNullOrEmpty((IList)GetErrors())) {
                    Border e = FindItemControl<Border>(errorItems, Enumerable.Last(GetErrors()), ResourceStrings.ResolveString(548652791), true);
                    if (e != null) {
                        e.Margin = new Thickness(5);
                    }
                }
            };
        }

        private void OnLoaded(object b, RoutedEventArgs d) {
            UpdateControls();
        }
        private void CopyErrorButton_Click(object b, RoutedEventArgs d) {
            // Each copy button's Tag holds the error that the button belongs to.
            Copy(((ComputationErrorInfo)((ImageButton)b).Tag).ToString(), this);
        }
        private void CopyAllButton_Click(object b, RoutedEventArgs d) {
            string e = GetErrorsText();
            if (!string.IsNullOrEmpty(e)) {
                Copy(e, this);
            }
        }
        private void UpdateControls() {
            EnableControls(!CollectionUtil.IsListNullOrEmpty((IList)GetErrors()), copyAllButton);
        }
        /// <summary>
        /// For three errors A, B and C, the text is A, a blank line, B, a blank line, then C, with
        /// nothing after the last entry. An empty array gives an empty string.
        /// </summary>
        public string GetErrorsText() {
            StringBuilder b = new StringBuilder();
            ComputationErrorInfo[] d = GetErrors();
            for (int e = 0; e <= d.Length - 1; e++) {
                b.Append(d[e].ToString());
                if (e < d.Length - 1) {
                    b.AppendLine();
                    b.AppendLine();
                }
            }
            return b.ToString();
        }
        public ComputationErrorInfo[] GetErrors() {
            return errorItems.ItemsSource as ComputationErrorInfo[];
        }
        /// <summary>
        /// Refreshes the copy-all button right away so its enabled state matches the new list.
        /// </summary>
        public void SetErrors(ComputationErrorInfo[] b) {
            errorItems.ItemsSource = b;
            UpdateControls();
        }
    }
}
