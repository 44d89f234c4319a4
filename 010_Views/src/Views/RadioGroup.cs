/*
 * A WPF control that shows a row of radio buttons built from item titles and keeps a SelectedIndex
 * dependency property in step with which button is checked. Titles come in through ItemsText
 * (semicolon-separated), SetItems or SetItemsFromEnum, and each rebuild clears the panel and
 * re-applies the current SelectedIndex. Changing the property checks the matching button through
 * ApplySelectedIndex. A click or loss of focus reads the checked button back into the property.
 * Indexes count only radio buttons, so separators in the panel never shift them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class RadioGroup : UserControl
    {

        /// <summary>
        /// Field initializers run before this body, so spBoxes already exists here.
        /// </summary>
        public RadioGroup()
        {
            Content = spBoxes;
            // The default value of 0 raises no change callback, so the selection is first applied
            // to the buttons when the control loads.
            Loaded += ToggleRadioButtons_Loaded;
        }

        /// <summary>
        /// Two-way by default, so a plain binding writes user picks back to the source; the default
        /// of 0 selects the first item.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(
                "SelectedIndex", typeof (int),
                typeof (RadioGroup),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedValue_Changed));

        WrapPanel spBoxes = new WrapPanel()
        {
            Orientation = Orientation.Horizontal
        };

        public event SelectionChangedHandler SelectionChanged;

        public void AddItem(string boxTitle)
        {
            var button = new RadioButton()
            {
                Content = new TextBlock()
                {
                    Text = boxTitle,
                    TextWrapping = TextWrapping.Wrap
                },
                Margin = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Template = (ControlTemplate) FindResource("PermissionRadioButtonTemplate")
            };
            // Each button shares one handler, which finds the index from the checked state rather
            // than from the sender's position.
            button.Click += rb_Click;
            spBoxes.Children.Add(button);
        }

        public void AddSeparator()
        {
            Separator sep = new Separator { Margin = new Thickness(5) };
            // Separators sit in the same panel, but GetRadioButtons skips them, so they do not
            // count as items.
            spBoxes.Children.Add(sep);
        }

        private void rb_Click(object sender, EventArgs e)
        {
            // Setting the property runs the change callback, which raises no event because the
            // value is already stored. The event raised below therefore carries the clicked
            // button's text.
            SelectedIndex = FindCheckedIndex();
            TextBlock textBlock = (TextBlock)((RadioButton) sender).Content;

            OnSelectionChanged(new ConnectorErrorEventArgs(textBlock.Text));
        }

        public string ItemsText
        {
            get { return String.Join(";", GetItemTexts()); }
            // A title containing ';' splits into several buttons, and null or empty leaves the
            // group with no buttons. New buttons start unchecked, so the stored index is applied
            // again afterwards.
            set
            {
                if (WpfUtil.IsDesignMode()) return;
                spBoxes.Children.Clear();
                if (!string.IsNullOrEmpty(value))
                    foreach (var title in value.Split(';'))
                    {
                        AddItem(title);
                    }
                ApplySelectedIndex(SelectedIndex);
            }
        }


        public string[] GetItemTexts()
        {
            return
                GetRadioButtons()
                    .Select(button => ((TextBlock) button.Content).Text)
                    .ToArray();
        }

        public void SetItems(string[] value)
        {
            if (WpfUtil.IsDesignMode()) return;
            spBoxes.Children.Clear();
            if (!CollectionUtil.IsListNullOrEmpty(value))
                foreach (var title in value)
                {
                    AddItem(title);
                }
            ApplySelectedIndex(SelectedIndex);
        }


        public string GetItemText(int index)
        {
            // Indexes that fail the range check give an empty string, which is what
            // ApplySelectedIndex passes for -1.
            if (NumberUtil.IsBetween(index, 0, GetRadioButtons().Count - 1))
                return ((TextBlock) GetRadioButtons()[index].Content).Text;
            return string.Empty;
        }

        /// <summary>
        /// Has no range check; an index outside the buttons throws from the list indexer.
        /// </summary>
        public void SetItemText(int index, string value)
        {
            ((TextBlock) GetRadioButtons()[index].Content).Text = value;
        }

        /// <summary>
        /// With duplicate titles the first match wins; -1 means not found.
        /// </summary>
        public int IndexOfItem(string title)
        {
            return Array.IndexOf(GetItemTexts(), title);
        }

        public bool TrySetItemText(string boxTitleValue, string newBoxTitleValue)
        {
            var index = IndexOfItem(boxTitleValue);
            if (index >= 0)
            {
                SetItemText(index, newBoxTitleValue);
                return true;
            }
            return false;
        }

        public List<RadioButton> GetRadioButtons()
        {
            return spBoxes.Children.OfType<RadioButton>().ToList();
        }

        public Orientation Orientation
        {
            get { return spBoxes.Orientation; }
            set { spBoxes.Orientation = value; }
        }

        /// <summary>
        /// Uses the stored SelectedIndex, not the checked state, to choose the button.
        /// </summary>
        public void FocusSelected()
        {

            // With no selection, or SelectedIndex past the last button, the first button gets
            // focus, if any.
            if (SelectedIndex > -1 && SelectedIndex < GetRadioButtons().Count)
                GetRadioButtons()[SelectedIndex].Focus();
            else if(CollectionChecks.HasItems(GetRadioButtons()))
                GetRadioButtons()[0].Focus();

        }

        #region Enum specific

        /// <summary>
        /// The enum's numeric value becomes the button index, so it lines up with a description
        /// only when that description sits at that position.
        /// </summary>
        public void SetItemsFromEnum<T>(T value)
        {
            SetItems(EnumUtil.GetEnumDescriptions<T>());
            SelectedIndex = Convert.ToInt32(value);
        }

        #endregion

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void OnSelectedValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadioGroup)
                .ApplySelectedIndex((int)e.NewValue);
        }

        public void ApplySelectedIndex(int index)
        {
            if (WpfUtil.IsDesignMode()) return;

            // The event fires only when index differs from the stored SelectedIndex, so the call
            // from the change callback, where both already match, raises none.
            bool eventChange = !(SelectedIndex == index);

            // A negative index clears every button, and an index at or past Count leaves them as
            // they are. For example, with three buttons, index 2 checks the last one and index 3
            // changes nothing.
            if (index < 0)
            {
                GetRadioButtons().ForEach(
                    rb => rb.IsChecked = false);
            }
            else if (GetRadioButtons().Count >= index + 1)
            {
                var selected = GetRadioButtons()[index];
                if (selected != null)
                {
                    List<RadioButton> toBeSet =  GetRadioButtons().Except(new[]{selected}).ToList();
                        
                    // The other buttons are unchecked first, so FindCheckedIndex never sees two
                    // checked buttons.
                    toBeSet.ForEach(x => x.IsChecked = false);
                    
                    selected.IsChecked = true;
                }
            }

            if (eventChange)
                OnSelectionChanged(new ConnectorErrorEventArgs(GetItemText(index)));
        }
 
        public int FindCheckedIndex()
        {
            // SingleOrDefault throws if more than one button is checked; with none checked the
            // result is -1.
            var selectedButton =
                GetRadioButtons()
                    .SingleOrDefault(e => e.IsChecked == true);

            if (selectedButton != null)
                return GetRadioButtons().IndexOf(selectedButton);

            return -1;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Writes the checked state back into the property when focus leaves, giving -1 when
            // nothing is checked.
            SelectedIndex = FindCheckedIndex();
            base.OnLostFocus(e);
        }

        protected void OnSelectionChanged(ConnectorErrorEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void ToggleRadioButtons_Loaded(object sender, RoutedEventArgs e)
        {
            ApplySelectedIndex(SelectedIndex);
        }
    }
}
