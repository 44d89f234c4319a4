/*
 * Shows a modal list of buttons, one per ActionInfo, and returns the name of the action the user
 * picks. ShowActionDialog sets Actions and Owner before showing the window, and the Loaded handler
 * builds the buttons from Actions, so the list must be set before the window loads. A click stores
 * the clicked button's Tag in SelectedAction and sets DialogResult to true, which closes the
 * dialog; closing it any other way yields an empty string.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Views;

namespace Morph
{
    internal partial class ActionDialog
    {
        public List<ActionInfo> Actions { get; set; } = [];

        public string SelectedAction { get; set; } = string.Empty;

        public ActionDialog()
        {
            InitializeComponent();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowData();
        }

        private void ShowData()
        {
            // Clearing first keeps a second Loaded call from adding duplicate buttons.
            stackPanel.Children.Clear();
            foreach (var action in Actions)
            {
                var actionButton = ControlFactory.CreateImageTextButton(action.Text, action.Image, 300, 35, 24, 24, null,
                    new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, Orientation.Horizontal,
                    action.Name, btnAction_Click);
                stackPanel.Children.Add(actionButton);
            }
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            var button = (IconLabel)sender;
            this.SelectedAction = button.Tag.ToString();
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }

        public static string ShowActionDialog(List<ActionInfo> actions, Window owner)
        {
            var dialog = new ActionDialog
            {
                Actions = actions,
                Owner = owner
            };
            var showDialog = dialog.ShowDialog();
            // ShowDialog has returned by now, so its nullable result holds a value.
            if (showDialog.Value == true)
                return dialog.SelectedAction;
            return string.Empty;
        }

        public sealed class ActionInfo
        {
            private ImageSource _image;
            private string _name = string.Empty;
            private string _text = string.Empty;

            public ActionInfo(string name, ImageSource image, string text)
            {
                Name = name;
                Image = image;
                Text = text;
            }

            public string Name { get => _name; set => _name = value; }

            public ImageSource Image { get => _image; set => _image = value; }

            public string Text { get => _text; set => _text = value; }
        }
    }
}
