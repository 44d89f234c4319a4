using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// The check box list of the string list picker (StringListPickerWindow places it as CheckBoxListUserControl):
    /// a CheckListControl under a row with a Select all and an Unselect all button. The buttons only raise
    /// SelectAllClick and UnselectAllClick (the picker checks or unchecks the items in its handlers); a toggled
    /// item raises Checked or Unchecked with its text, after its new state.
    /// </summary>
    internal sealed class CheckBoxListUserControl : UserControl
    {
        private readonly CheckListControl checkList;

        public CheckBoxListUserControl()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            buttons.Children.Add(ControlFactory.CreateButton("Select all", null, null, new Thickness(0, 0, 5, 0),
                HorizontalAlignment.Left, VerticalAlignment.Center, (s, e) => OnSelectAllClick(e)));
            buttons.Children.Add(ControlFactory.CreateButton("Unselect all", null, null, new Thickness(0),
                HorizontalAlignment.Left, VerticalAlignment.Center, (s, e) => OnUnselectAllClick(e)));

            checkList = new CheckListControl();
            checkList.ItemToggled += CheckList_ItemToggled;

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            panel.Children.Add(buttons);
            panel.Children.Add(checkList);
            Content = panel;
        }

        public bool IsSelectionRequired
        {
            get => checkList.IsSelectionRequired;
            set => checkList.IsSelectionRequired = value;
        }

        public void Clear() => checkList.Clear();

        public void AddItem(string text, bool isChecked, string description, System.Windows.Media.ImageSource image) =>
            checkList.AddItem(text, isChecked, description, image);

        public void CheckAll() => checkList.CheckAll();

        public void UncheckAll() => checkList.UncheckAll();

        public bool ValidateSelection(string fieldName) => checkList.ValidateSelection(fieldName);

        public event StringEventHandler Checked;
        public event StringEventHandler Unchecked;
        public event RoutedEventHandler SelectAllClick;
        public event RoutedEventHandler UnselectAllClick;

        /// <summary>
        /// The list reports only which item was toggled; its state is read back from the checked items.
        /// </summary>
        private void CheckList_ItemToggled(object sender, StringEventArgs e)
        {
            if (checkList.GetCheckedTags().Contains(e.Value))
            {
                Checked?.Invoke(this, e);
            }
            else
            {
                Unchecked?.Invoke(this, e);
            }
        }

        private void OnSelectAllClick(RoutedEventArgs e) => SelectAllClick?.Invoke(this, e);

        private void OnUnselectAllClick(RoutedEventArgs e) => UnselectAllClick?.Invoke(this, e);
    }
}
