using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The list picker the board selector opens (BoardSelectorField): a modal window titled with the caption that
    /// shows the prompt above the items, with the given item selected first; OK (or a double click on an item)
    /// accepts the selected item, Cancel or closing leaves the selection as it was.
    /// </summary>
    internal static class DataDialog
    {
        public static bool ShowPicker(IEnumerable items, ref object selected, string caption, string prompt, Window owner)
        {
            var list = new ListBox { ItemsSource = items, SelectedItem = selected, Margin = new Thickness(0, 6, 0, 6) };
            var okButton = new Button { Content = "OK", Width = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            var cancelButton = new Button { Content = "Cancel", Width = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            var panel = new DockPanel { Margin = new Thickness(10) };
            var promptText = new TextBlock { Text = prompt, TextWrapping = TextWrapping.Wrap };
            DockPanel.SetDock(promptText, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(promptText);
            panel.Children.Add(buttons);
            panel.Children.Add(list);
            var window = new Window
            {
                Title = caption,
                Content = panel,
                Width = 360,
                Height = 320,
                Owner = owner,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            // Nothing selected keeps the window open: an accepted pick always carries an item.
            okButton.Click += (sender, e) => { if (list.SelectedItem != null) window.DialogResult = true; };
            list.MouseDoubleClick += (sender, e) => { if (list.SelectedItem != null) window.DialogResult = true; };
            if (window.ShowDialog() != true)
            {
                return false;
            }
            selected = list.SelectedItem;
            return true;
        }
    }
}
