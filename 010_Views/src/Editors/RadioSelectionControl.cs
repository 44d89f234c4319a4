/*
 * A form control whose content is a vertical EnumComboBox2 built in CreateContent. Its item and
 * selection members forward to that box. A selection change in the box shows the popup and raises
 * SelectionChanged. Checking the control writes the box's selected index back to it.
 */
using Morph.CSContracts;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed class RadioSelectionControl : FormControlBase
    {
        /// <summary>
        /// Assigned only in CreateContent, so every member that uses it needs CreateContent to have
        /// run first.
        /// </summary>
        private EnumComboBox2 _ItemBox;

        public event EventHandler SelectionChanged;

        public RadioSelectionControl()
        {
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            // SelectedItemIndex reads _ItemBox.SelectedIndex, so this assigns the box its own
            // current index.
            _ItemBox.SelectedIndex = SelectedItemIndex;
        }

        protected override UIElement CreateContent()
        {
            _ItemBox = new EnumComboBox2()
            {
                Focusable = false,
                Orientation = System.Windows.Controls.Orientation.Vertical,
            };
            _ItemBox.SelectionChanged += ItemBox_SelectionChanged;
            return _ItemBox;
        }

        private void ItemBox_SelectionChanged(object sender, StringEventArgs e)
        {
            // SelectionChanged is raised with EventArgs.Empty, not with the StringEventArgs the
            // box supplied.
            ShowPopup();
            OnSelectionChanged(EventArgs.Empty);
        }

        public bool GetIsEnabled()
        {
            return _ItemBox.IsEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            _ItemBox.IsEnabled = value;
        }

        public void AddItem(string text)
        {
            _ItemBox.AddItem(text);
        }

        public void ClearItems()
        {
            _ItemBox.ClearItems();
        }

        public String SelectedItemValue
        {
            get { return _ItemBox.SelectedItemValue; }
            set { _ItemBox.SelectedItemValue = value; }
        }

        public int SelectedItemIndex
        {
            get { return _ItemBox.SelectedIndex; }
            set { _ItemBox.SelectedIndex = value; }
        }

        public bool HasItemPair(string value, string tag)
        {
            return _ItemBox.HasItemPair(value, tag);
        }

        public String GetSelectedItemText()
        {
            // Reads the text at the box's current index, whatever that index is.
            return _ItemBox.GetItemText(_ItemBox.SelectedIndex);
        }

        public void SelectItemByText(string value)
        {
            // The result of FindItemByText becomes the index directly, including whatever it
            // returns for text it does not find.
            _ItemBox.SelectedIndex = _ItemBox.FindItemByText(value);
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }
}
