/*
 * Shows a list of strings in a modal window and lets the user copy them all to the clipboard as
 * text, one line each. ShowLines stores the list before the window loads, and OnLoaded binds it to
 * the list view.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
namespace Editors
{
    internal sealed partial class StringListWindow: System.Windows.Window {
        private List<string> lines;
        public StringListWindow() {
            InitializeComponent();
            // The main window is the default owner; ShowLines replaces it only when a non-null
            // owner is passed.
            this.Owner = Morph.Global.MainWindow;
            this.Icon = Morph.Global.Icon;
        }
        public System.Collections.Generic.List<string> GetLines() {
            return lines;
        }
        private void SetLines(System.Collections.Generic.List<string> value) {
            lines = value;
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            // The list is bound directly as ItemsSource, so it must be set through ShowLines
            // before the window loads.
            linesList.ItemsSource = GetLines();
        }
        private void OnCopyClick(object sender, System.Windows.RoutedEventArgs args) {
            // Copying a null or empty list does nothing; otherwise every line, including the last,
            // ends with a newline.
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(GetLines())) {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (var line in GetLines()) {
                    builder.AppendLine(line);
                }
                Morph.Util.ClipboardHelper.Copy(builder.ToString(), this);
            }
        }
        public static void ShowLines(System.Collections.Generic.List<string> values, System.Windows.Window owner) {
            Editors.StringListWindow created = new StringListWindow();
            created.SetLines(values);
            var window = created;
            if (owner != null) {
                window.Owner = owner;
            }
            window.ShowDialog();
        }
    }
}
