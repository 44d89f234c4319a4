/*
 * Shows a set of strings as radio buttons in a wrap panel and tracks the checked one through
 * SelectedIndex, a dependency property that binds two-way by default. Items come from ItemsText,
 * SetItems, AddItem, AddButton or the localized descriptions of an enum, and each button's Checked
 * event feeds back into SelectedIndex. UpdateSelection pushes an index onto the buttons; it runs
 * on load, after items are replaced and whenever SelectedIndex is set, including on focus loss,
 * when the checked button is read back. SelectionChanged carries the text of the newly selected
 * item.
 */
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    internal sealed class RadioButtonGroup : UserControl
    {
        /// <summary>
        /// The text is the selected item's, or empty when the index matches no button.
        /// </summary>
        public event StringEventHandler SelectionChanged;
        /// <summary>
        /// Holds items and separators alike; buttons are found by filtering its children to
        /// RadioButton, so separators never count toward an index.
        /// </summary>
        private readonly WrapPanel _Panel = new WrapPanel { Orientation = Orientation.Horizontal };
        /// <summary>
        /// Margin for buttons; SetButtonMargin reapplies it to existing ones, while separators keep
        /// their own.
        /// </summary>
        private Thickness _Margin = new Thickness(5);
        /// <summary>
        /// Defaults to 0, so the first button is checked once items exist.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(RadioButtonGroup),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedIndex_PropertyChanged));

        public RadioButtonGroup()
        {
            Content = _Panel;
            // A SelectedIndex given before the buttons exist cannot check anything, so it is
            // applied again on Loaded.
            Loaded += RadioButtonGroup_Loaded;
        }

        #region Items

        public void AddItem(string content)
        {
            // The text is localized first, so displayed, returned and compared text is the
            // localized one.
            RadioButton item = ControlFactory.CreateRadioButton(Localizer.Localize(content), _Margin,
                HorizontalAlignment.Left, VerticalAlignment.Center, Item_Checked);
            _Panel.Children.Add(item);
        }
        public void AddButton(RadioButton radioButton)
        {
            radioButton.Margin = _Margin;
            // Buttons created elsewhere join the same Checked handling as generated ones.
            radioButton.Checked += Item_Checked;
            _Panel.Children.Add(radioButton);
        }

        public void AddSeparator()
        {
            Separator separator = new Separator { Margin = new Thickness(5) };
            _Panel.Children.Add(separator);
        }

        public void ClearItems()
        {
            // Only buttons are unhooked and removed, separators stay; GetButtons returns a
            // separate list, so removing while looping is allowed.
            foreach (RadioButton item in GetButtons())
            {
                item.Checked -= Item_Checked;
                _Panel.Children.Remove(item);
            }
        }

        private void Item_Checked(object sender, EventArgs e)
        {
            int newSelectedIndex = FindCheckedIndex();
            // Checking a button that already matches SelectedIndex raises nothing, which also
            // stops the echo when UpdateSelection checks a button itself.
            if (SelectedIndex == newSelectedIndex)
            {
                return;
            }
            SelectedIndex = newSelectedIndex;
            // A TextBlock content gives its Text; any other content gives its string form.
            string radioButtonText = GetButtonText((RadioButton)sender);
            RaiseSelectionChanged(radioButtonText);
        }

        public string ItemsText
        {
            get => string.Join(";", GetItems());
            set
            {
                if (WpfUtil.IsDesignMode())
                {
                    return;
                }

                // Replaces every child, separators included; null or empty text leaves no items.
                _Panel.Children.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    // Pieces are split on semicolons, e.g. "A;B;C" gives three buttons in that
                    // order.
                    foreach (string item in value.Split(';'))
                    {
                        AddItem(item);
                    }
                }

                // Re-applies the current index to the new buttons, e.g. index 1 checks the second,
                // while an index past the new count checks none.
                UpdateSelection(SelectedIndex);
            }
        }
        public string[] GetItems() => GetButtons().Select(GetButtonText).ToArray();

        private static string GetButtonText(RadioButton radioButton) =>
            radioButton.Content is TextBlock textBlock ? textBlock.Text : radioButton.Content?.ToString() ?? string.Empty;

        public void SetItems(string[] items)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            _Panel.Children.Clear();
            if (!CollectionUtil.IsListNullOrEmpty(items))
            {
                foreach (string item in items)
                {
                    AddItem(item);
                }
            }

            UpdateSelection(SelectedIndex);
        }

        public string GetItemText(int index)
        {
            // Only an index that passes the range check against 0 and the last button reads a
            // button; any other, such as -1 for no selection, gives an empty string.
            if (NumberUtil.IsBetween(index, 0, GetButtons().Count - 1, true, true))
            {
                return GetButtonText(GetButtons()[index]);
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetSelectedText() => GetItemText(SelectedIndex);

        /// <summary>
        /// Maps the selected text back to an enum through its localized description; an empty
        /// selection or text matching no description throws SystemFailureException.
        /// </summary>
        public T GetSelectedEnum<T>() where T : global::System.Enum
        {
            string enumDescription = GetSelectedText();
            if (string.IsNullOrEmpty(enumDescription))
            {
                throw new SystemFailureException($"Could not convert a text to a {nameof(Enum)} value.");
            }
            object? enumValue = LocalizedEnumUtil.GetEnumFromDescription(enumDescription, typeof(T));
            if (enumValue != null)
            {
                return (T)enumValue;
            }
            else
            {
                throw new SystemFailureException($"Could not convert {typeof(T).FullName} <- {enumDescription}");
            }
        }
        public void SelectEnumByDescription<T>(T enumValue) where T : global::System.Enum
        {
            // IndexOfItem gives -1 when the description is not among the buttons, which clears the
            // selection.
            int index = IndexOfItem(LocalizedEnumUtil.GetEnumDescription(enumValue!));
            SelectedIndex = index;
        }

        /// <summary>
        /// Requires the button's content to be a TextBlock for the cast.
        /// </summary>
        public void SetItemText(int index, string item) => ((TextBlock)GetButtons()[index].Content).Text = item;

        /// <summary>
        /// Matches against each button's displayed text in order, so the first of equal texts wins
        /// and no match gives -1.
        /// </summary>
        public int IndexOfItem(string item) => Array.IndexOf(GetItems(), item);

        public bool TrySetItemText(string itemOld, string itemNew)
        {
            int index = IndexOfItem(itemOld);
            if (index >= 0)
            {
                SetItemText(index, itemNew);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a new list in panel order without separators; positions in it are the indexes
        /// SelectedIndex uses.
        /// </summary>
        public List<RadioButton> GetButtons() => _Panel.Children.OfType<RadioButton>().ToList();

        public Orientation Orientation
        {
            get => _Panel.Orientation;
            set => _Panel.Orientation = value;
        }

        public void FocusSelected()
        {
            // A stale index past the end falls back to the first button.
            if (SelectedIndex > -1 && SelectedIndex < GetButtons().Count)
            {
                GetButtons()[SelectedIndex].Focus();
            }
            else
            {
                if (GetButtons().Count > 0)
                {
                    GetButtons()[0].Focus();
                }
            }
        }

        #endregion

        #region localized enum value operations

        /// <summary>新しい項目群で項目群を更新します。</summary>
        /// __INFO__ 呼び出した後、<c>SelectEnumByDescription</c>を呼び出して選択状態を指定してください。
        public void SetEnumItemsExcluding<T>(T[] exceptedItems) where T : global::System.Enum
        {
            // Collects the excluded descriptions first, then keeps the enum's descriptions in
            // their listed order minus those; a null or empty array excludes nothing.
            List<string> exceptedItemTexts = [];
            if (!CollectionUtil.IsListNullOrEmpty(exceptedItems))
            {
                foreach (T exceptedItem in exceptedItems)
                {
                    exceptedItemTexts.Add(LocalizedEnumUtil.GetEnumDescription(exceptedItem!));
                }
            }
            var settingTexts = new List<string>();
            foreach (string item in LocalizedEnumUtil.GetEnumDescriptions<T>())
            {
                if (!exceptedItemTexts.Contains(item))
                {
                    settingTexts.Add(item);
                }
            }
            // The old SelectedIndex is applied to the shorter list, e.g. with members A, B, C, D
            // and B excluded, index 2 now points at D.
            SetItems(settingTexts.ToArray());
        }

        public void SelectEnum<T>(T enumValue) where T : global::System.Enum
        {
            // 除外項目を含んだ選択肢を作り、値を選択状態にします。
            SetItems(LocalizedEnumUtil.GetEnumDescriptions<T>());
            // The enum's numeric value is used as the button index, e.g. a member with value 2
            // checks the third description.
            SelectedIndex = Convert.ToInt32(enumValue);
            UpdateSelection(SelectedIndex);
        }

        public void SetEnumItems<T>(T newEnumValue, T[] exceptedItems) where T : global::System.Enum
        {
            // Exclusions come first so the lookup runs on the reduced list; an excluded
            // newEnumValue finds no button and leaves nothing selected.
            SetEnumItemsExcluding(exceptedItems);
            // 更新先が無い場合にはコンボボックスの選択状態も解除されないので、選択状態を解除しています。
            SelectEnumByDescription(newEnumValue);
        }

        #endregion

        #region Margin

        public Thickness GetButtonMargin() => _Margin;
        public void SetButtonMargin(Thickness newMargin)
        {
            _Margin = newMargin;
            // ApplyMargin reads the field, so it must be assigned before the loop.
            GetButtons().ForEach(ApplyMargin);
        }

        #endregion
        #region Tag

        public object? GetSelectedTag()
        {
            // SingleOrDefault throws when more than one button is checked.
            var checkedRadioButton = GetButtons().SingleOrDefault(item => item.IsChecked == true);
            return checkedRadioButton?.Tag;
        }
        public void SelectByTag(object? tag)
        {
            // Tags are compared with Equals, so a boxed value type matches another box of the
            // same value.
            var found = GetButtons().SingleOrDefault(item => Equals(item.Tag, tag));
            if (found != null)
            {
                // The others are unchecked first so that, when the found button's Checked handler
                // looks for the checked button, exactly one is.
                GetButtons().Except([found]).ToList().ForEach(item => item.IsChecked = false);
                found.IsChecked = true;
            }
            else
            {
                // With no match, the setter's UpdateSelection unchecks every button.
                SelectedIndex = -1;
            }
        }

        #endregion

        #region SelectedIndex

        /// <summary>
        /// Carries values set by binding or SetValue to the buttons; WPF calls it only when the
        /// value actually changes.
        /// </summary>
        private static void SelectedIndex_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadioButtonGroup)d).UpdateSelection((int)e.NewValue);
        }
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set
            {
                // The setter runs UpdateSelection even for an unchanged value, which the change
                // callback alone would skip.
                SetValue(SelectedIndexProperty, value);
                UpdateSelection(value);
            }
        }
        public void UpdateSelection(int index)
        {
            if (WpfUtil.IsDesignMode())
            {
                return; // デザイン上は項目を選択できないためなにもしない。
            }
            // SelectionChanged is raised only when the requested index differs from the stored
            // one, e.g. stored 0 and request 2 report the third item's text.
            bool hasChanged = SelectedIndex != index;
            if (index < 0) // 未選択のとき
            {
                GetButtons().ForEach(item => item.IsChecked = false);
            }
            else
            {
                // An index past the last button leaves the checks as they are, e.g. index 3 with
                // three buttons changes nothing.
                if (GetButtons().Count >= index + 1)
                {
                    RadioButton? selectedRadioButton = GetButtons()[index];
                    if (selectedRadioButton != null)
                    {
                        // 他の項目を未選択にする
                        GetButtons().Except([selectedRadioButton]).ToList().ForEach(item => item.IsChecked = false);
                        selectedRadioButton.IsChecked = true;
                    }
                }
            }
            if (hasChanged)
            {
                OnSelectionChanged(new StringEventArgs(GetItemText(index)));
            }
        }

        /// <returns>
        /// -1のとき、項目を選択していない。
        /// それ以外のとき、選択している項目のインデックス。
        /// </returns>
        public int FindCheckedIndex()
        {
            RadioButton? checkedRadioButton = GetButtons().SingleOrDefault(item => item.IsChecked == true);
            if (checkedRadioButton == null)
            {
                return -1;
            }
            else
            {
                // Buttons are matched by reference to get their panel position.
                return GetButtons().IndexOf(checkedRadioButton);
            }
        }

        #endregion

        #region LostFocus

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Reads the checked button back into SelectedIndex when focus leaves, which also
            // updates a two-way binding; -1 when none is checked.
            SelectedIndex = FindCheckedIndex();
            base.OnLostFocus(e);
        }

        #endregion

        #region Events

        /// <summary>
        /// OnSelectionChanged takes prepared args while RaiseSelectionChanged wraps a text; both
        /// raise SelectionChanged only when a handler is attached.
        /// </summary>
        protected void OnSelectionChanged(StringEventArgs e) => SelectionChanged?.Invoke(this, e);

        protected void RaiseSelectionChanged(string text) => SelectionChanged?.Invoke(this, new StringEventArgs(text));

        private void RadioButtonGroup_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSelection(SelectedIndex);
        }

        private void ApplyMargin(RadioButton aItem)
        {
            aItem.Margin = _Margin;
        }

        #endregion
    }
}
