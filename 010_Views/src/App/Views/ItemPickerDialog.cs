/*
 * Modal dialog that lets the user either pick a string from a filterable list or type a new one.
 * The caller first sets the items, initial custom text, preselected value and item name, usually
 * through ShowPicker. On Loaded the dialog formats its labels with the item name and fills the
 * list. Two radio buttons switch modes: custom mode disables the filter and list and shows the
 * text input. Confirming stores either the trimmed custom text or the selected entry as the
 * result, which ShowPicker returns with a flag saying which mode was used.
 */
namespace App.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// Interaction logic for ItemPickerDialog.xaml
    /// </summary>
    internal sealed partial class ItemPickerDialog : DialogWindowBase
    {
        private IEnumerable<string> _items;

        private string _text = string.Empty;
        /// <summary>
        /// Holds the preselected value on entry and the chosen value after OK.
        /// </summary>
        private string _result = string.Empty;
        private string _label = string.Empty;

        public ItemPickerDialog()
        {
            InitializeComponent();
        }

        public IEnumerable<string> GetItems()
        {
            return _items;
        }
        
        public void SetItems(IEnumerable<string> items)
        {
            _items = items;
        }
        
        public string GetCustomText()
        {
            return _text;
        }
        
        public void SetCustomText(string text)
        {
            _text = text;
        }
        
        public string GetSelectedValue()
        {
            return _result;
        }
        
        public void SetSelectedValue(string result)
        {
            _result = result;
        }
        
        public string GetItemName()
        {
            return _label;
        }
        
        public void SetItemName(string text)
        {
            _label = text;
        }

        
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            
            // Switches from sizing to content to manual sizing so the grip can resize the window
            // freely.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }
            
        private void ItemPickerDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            
            this.InitControls<Button>("ItemPickerDialogButtons");

            // The hint uses a localized template; the radio labels are format templates whose
            // placeholder receives the lower-cased item name, e.g. "Folder" gives "folder".
            CustomInput.SetHint(string.Format(Lw("MessageBoxExNewItem"), GetItemName()));
            DefaultRadio.Content = string.Format(DefaultRadio.Content.ToString(), GetItemName().ToLower());
            CustomRadio.Content = string.Format(CustomRadio.Content.ToString(), GetItemName().ToLower());

            FillListBox();
        }
            
        private void FillListBox()
        {
            // Keeps the current list choice across refilters; on the first fill nothing is
            // selected yet, so the caller's preselected value is used.
            string selected = (ItemList.SelectedItem as string) ?? GetSelectedValue();
            ItemList.ItemsSource = FilterItems(GetItems(), FilterBox.Text);
                
            if (selected != null)
            {
                ItemList.SelectedItem = selected;
            }
            
            // The custom input is reset to the initial custom text on every refill, which includes
            // each keystroke in the filter box.
            CustomInput.Text = GetCustomText();
            UpdateRadioButtonState();
        }
        
        private IEnumerable<string> FilterItems(IEnumerable<string> items, string filter)
        {
            // An empty filter returns the input sequence unchanged; otherwise matching is a
            // case-insensitive substring test, e.g. "ab" keeps "Tab" and "ABC".
            if (string.IsNullOrEmpty(FilterBox.Text))
            {
                return items;
            }

            List<string> result = new List<string>();
            foreach (string item in items)
            {
                if (StringUtil.StringContainsCaseInsensitive(item, filter))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        private void OnNewItem(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateRadioButtonState();
        }
        
        private void OnSelectItem(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateRadioButtonState();
        }

        private void Tb_filter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            FillListBox();
        }
        
        private void OnResultChanged(object sender, ObjectEventArgs e)
        {
            // Confirms the dialog the same way as the OK button.
            Btn_ok_Click();
        }
        
        private void Btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Btn_ok_Click();
        }

        private void UpdateRadioButtonState()
        {
            // Radio Checked events raised while the XAML is still loading are ignored until the
            // window reports it is initialized.
            if (IsInitialized)
            {
                WpfUtil.EnableControls(!IsCustomSelected(), FilterBox, ItemList);
                WpfUtil.SetVisibility(IsCustomSelected(), CustomInput);
            }
        }

        public bool IsCustomSelected()
        {
            return CustomRadio.IsChecked.Value;
        }

        public void SetCustomSelected(bool selected)
        {
            if (selected)
            {
                CustomRadio.IsChecked = true;
                return;
            }

            DefaultRadio.IsChecked = true;
        }
        
        private void Btn_ok_Click()
        {
            // If neither custom mode nor a list item is selected, the result keeps its previous
            // value while the dialog still closes with true.
            if (IsCustomSelected())
            {
                SetSelectedValue(CustomInput.Text.Trim());
            }
            else if (ItemList.SelectedItem != null)
            {
                SetSelectedValue(ItemList.SelectedItem as string);
            }
            
            DialogResult = true;
        }
        
        /// <summary>
        /// Helper method to show ItemPickerDialog as modal window.
        /// </summary>
        public static bool ShowPicker(
            IEnumerable<string> items, string text, ref string result, out bool newItem, string title, string label, Window owner)
        {
            ItemPickerDialog msgBoxEx = new ItemPickerDialog();
            msgBoxEx.SetItems(items);
            msgBoxEx.SetCustomText(text);
            msgBoxEx.SetSelectedValue(result);
            msgBoxEx.Title = title;
            msgBoxEx.SetItemName(label);
            msgBoxEx.Owner = owner;
            
            // ShowDialog blocks until the dialog closes; newItem is assigned before the check so
            // the out parameter is set on cancel too, while result is left unchanged.
            bool? dialogResult = msgBoxEx.ShowDialog();
            newItem = false;
            
            if (dialogResult.Value)
            {
                result = msgBoxEx.GetSelectedValue();
                newItem = msgBoxEx.IsCustomSelected();
            }

            return dialogResult.Value;
        }
    }
}
