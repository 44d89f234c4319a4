/*
 * A UserControl that lays out radio buttons in a WrapPanel and mirrors the checked button in the
 * SelectedIndex dependency property, which binds two-way by default. Items come from plain
 * strings, enum descriptions or prebuilt buttons, and can be read back by text, tag or mapped enum
 * value. Setting SelectedIndex runs UpdateSelection, which checks the matching button and unchecks
 * the rest, and a user's check flows back through OnRadioButtonChecked into SelectedIndex.
 * Subscribers added with AddSelectionChanged receive the selected text.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App;
internal sealed class RadioButtonGroup : UserControl
{
    private Thickness itemMargin = new Thickness(5);
    /// <summary>
    /// The default of 0 means the first item is checked whenever items are set or the control
    /// loads, unless the index has been changed.
    /// </summary>
    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(ResourceText.aqa(1453149539), typeof(int), typeof(RadioButtonGroup), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));
    private readonly WrapPanel itemsPanel = new WrapPanel { Orientation = Orientation.Horizontal };

    public RadioButtonGroup()
    {
        Content = itemsPanel;
        Loaded += OnLoaded;
    }

    public void AddItem(string text)
    {
        RadioButton radioButton = ControlFactory.CreateRadioButton(
            Localizer.Localize(text),
            itemMargin,
            HorizontalAlignment.Left, VerticalAlignment.Center, OnRadioButtonChecked);
        itemsPanel.Children.Add(radioButton);
    }

    public void AddItem(RadioButton radioButton)
    {
        radioButton.Margin = itemMargin;
        radioButton.Checked += OnRadioButtonChecked;
        itemsPanel.Children.Add(radioButton);
    }

    public void AddSeparator()
    {
        Separator separator = new Separator { Margin = new Thickness(5) };
        itemsPanel.Children.Add(separator);
    }

    public void ClearItems()
    {
        foreach (RadioButton radioButton in GetRadioButtons())
        {
            // Only radio buttons are removed, so separators added by AddSeparator stay; ItemsText
            // and SetItems instead clear every child.
            radioButton.Checked -= OnRadioButtonChecked;
            itemsPanel.Children.Remove(radioButton);
        }
    }

    private void OnRadioButtonChecked(object sender, EventArgs e)
    {
        int index = FindCheckedIndex();
        // When UpdateSelection checks a button, this handler runs with that index already stored
        // and returns here. A user click finds a new index, stores it, and raises the change with
        // the clicked button's text.
        if (SelectedIndex == index)
        {
            return;
        }

        SelectedIndex = index;
        RaiseSelectionChanged(GetButtonText((RadioButton)sender));
    }

    public string ItemsText
    {
        // Reading joins the button texts with a separator taken from resources, but writing always
        // splits on ';', so "Low;High" gives two buttons and an empty value gives none. Writing
        // does nothing in design mode, and the stored SelectedIndex is reapplied to the new
        // buttons.
        get { return string.Join(ResourceText.aqa(1453153778), GetItemTexts()); }
        set
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            itemsPanel.Children.Clear();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (string item in value.Split(';'))
                {
                    AddItem(item);
                }
            }

            UpdateSelection(SelectedIndex);
        }
    }

    public string[] GetItemTexts()
    {
        return GetRadioButtons().Select(GetButtonText).ToArray();
    }

    private static string GetButtonText(RadioButton radioButton)
    {
        // A TextBlock content gives its Text; any other content gives its string form.
        return radioButton.Content is TextBlock textBlock ? textBlock.Text : radioButton.Content?.ToString() ?? string.Empty;
    }

    public void SetItems(string[] items)
    {
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        itemsPanel.Children.Clear();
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
        // An index that NumberUtil.IsBetween rejects for 0 to Count-1 gives an empty string, such
        // as -1 when nothing is selected.
        if (NumberUtil.IsBetween(index, 0, GetRadioButtons().Count - 1, true, true) == false)
        {
            return string.Empty;
        }

        return GetButtonText(GetRadioButtons()[index]);
    }

    public string GetSelectedText()
    {
        return GetItemText(SelectedIndex);
    }

    public T GetSelectedEnum<T>() where T : System.Enum
    {
        // Maps the selected text back through its localized description; empty text, or text that
        // matches no member of T, throws SystemFailureException.
        string
            text = GetSelectedText();
        if (string.IsNullOrEmpty(text))
        {
            throw new SystemFailureException(ResourceText.aqa(1453149567));
        }

        object value = LocalizedEnumUtil.GetEnumFromDescription(text, typeof(T));
        if (value == null)
        {
            throw new SystemFailureException(ResourceText.aqa(1453149482) + typeof(T).FullName +
                                             ResourceText.aqa(1453149489) + text + ResourceText.aqa(1453150642));
        }

        return (T)value;
    }

    /// <summary>
    /// The index must lie within the button list and the button's Content must be a TextBlock;
    /// otherwise the list access or the cast throws.
    /// </summary>
    public void SetItemText(int index, string text)
    {
        ((TextBlock)GetRadioButtons()[index].Content).Text = text;
    }

    public int IndexOfItem(string text)
    {
        return
            Array.IndexOf(GetItemTexts(), text);
    }

    public bool TrySetItemText(string oldText, string newText)
    {
        int index = IndexOfItem(oldText);
        if (index >= 0)
        {
            SetItemText(index, newText);
            return true;
        }

        return false;
    }

    public List<RadioButton> GetRadioButtons()
    {
        return itemsPanel.Children.OfType<RadioButton>().ToList();
    }

    public Orientation ItemOrientation
    {
        get { return itemsPanel.Orientation; }
        set { itemsPanel.Orientation = value; }
    }

    public void FocusSelected()
    {
        // With no selection the first button gets focus, while a stored index past the last button
        // focuses nothing.
        if (SelectedIndex > -1)
        {
            if (SelectedIndex < GetRadioButtons().Count)
            {
                GetRadioButtons()[SelectedIndex].Focus();
            }
        }
        else
        {
            if (GetRadioButtons().Count > 0)
            {
                GetRadioButtons()[0].Focus();
            }
        }
    }

    public void SetEnumItemsExcept<T>(T[] excluded)
    {
        if (!typeof(T).IsEnum)
        {
            throw new Exception(ResourceText.aqa(1453151888));
        }


        // Exclusion compares localized descriptions; the remaining items keep the order that
        // GetEnumDescriptions returns.
        List<string>
            excludedDescriptions = new List<string>();
        if (!CollectionUtil.IsListNullOrEmpty(excluded))
        {
            foreach (var item in excluded)
            {
                excludedDescriptions.Add(LocalizedEnumUtil.GetEnumDescription(item));
            }
        }

        List<string>
            descriptions = new List<string>();
        foreach (string description in LocalizedEnumUtil.GetEnumDescriptions<T>())
        {
            if (!excludedDescriptions.Contains(description))
            {
                descriptions.Add(description);
            }
        }

        SetItems(descriptions.ToArray());
    }

    public void SelectEnum<T>(T value)
    {
        SetItems(LocalizedEnumUtil.GetEnumDescriptions<T>());
        // The enum's numeric value is used directly as the button position, so a member with value
        // 2 checks the third button, which is correct only where values match positions.
        SelectedIndex = Convert.ToInt32(value);
        UpdateSelection(SelectedIndex);
    }

    public Thickness GetItemMargin()
    {
        return itemMargin;
    }

    public void SetItemMargin(Thickness margin)
    {
        itemMargin = margin;
        GetRadioButtons().ForEach(ApplyItemMargin);
    }

    private void ApplyItemMargin(RadioButton radioButton)
    {
        radioButton.Margin = itemMargin;
    }

    public object GetSelectedTag()
    {
        RadioButton
            selected = GetRadioButtons().SingleOrDefault(static button => button.IsChecked == true);
        if (selected != null)
        {
            return selected.Tag;
        }

        return null;
    }

    public void SelectByTag(object tag)
    {
        // Compares tags with object.Equals, so a boxed value type matches a separate copy.
        RadioButton match = GetRadioButtons().SingleOrDefault(button => object.Equals(button.Tag, tag));
        // Checking the match raises Checked, and OnRadioButtonChecked then updates SelectedIndex;
        // with no match, SelectedIndex -1 unchecks every button.
        if (match != null)
        {
            GetRadioButtons().Except(new[] { match }).ToList().ForEach(static button => button.IsChecked = false);
            match.IsChecked = true;
        }
        else
        {
            SelectedIndex = -1;
        }
    }
    public int SelectedIndex
    {
        get { return (int)GetValue(SelectedIndexProperty); }
        set
        {
            // SetValue runs UpdateSelection through OnSelectedIndexChanged only when the value
            // differs; this second call also covers assigning the same value again.
            SetValue(SelectedIndexProperty, value);
            UpdateSelection(value);
        }
    }

    private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        RadioButtonGroup group = (RadioButtonGroup)d;
        group.UpdateSelection((int)e.NewValue);
    }

    public void UpdateSelection(int index)
    {
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // The setter and property callback store the value first, so changed is true only when
        // UpdateSelection is called directly with another index. For example, if 1 is stored,
        // UpdateSelection(2) checks the third button and raises the change with its text.
        bool changed = !(SelectedIndex == index);
        if (index < 0)
        {
            GetRadioButtons().ForEach(static button => button.IsChecked = false);
        }
        else
        {
            // Count < index + 1 means index >= Count, for example index 3 with three buttons.
            if (GetRadioButtons().Count < index + 1)
            {
                //do nothing, index is out of bounds
            }
            else
            {
                RadioButton selected = GetRadioButtons()[index];
                if (selected != null)
                {
                    // The other buttons are unchecked before the target is checked, so when its
                    // Checked event reaches OnRadioButtonChecked only one button is checked.
                    GetRadioButtons().Except(new[] { selected }).ToList().ForEach(static button => button.IsChecked = false);
                    selected.IsChecked = true;
                }
            }
        }

        if (changed)
        {
            OnSelectionChanged(new StringEventArgs(GetItemText(index)));
        }
    }

    public int FindCheckedIndex()
    {
        RadioButton
            selected = GetRadioButtons().SingleOrDefault(static button => button.IsChecked == true);
        if (selected == null)
        {
            return -1;
        }

        return GetRadioButtons().IndexOf(selected);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        UpdateSelection(SelectedIndex);
    }

    /// <summary>
    /// Reads SelectedIndex back from the checked button when focus leaves, so a two-way binding
    /// sees the final choice.
    /// </summary>
    protected override void OnLostFocus(RoutedEventArgs e)
    {
        SelectedIndex = FindCheckedIndex();
        base.OnLostFocus(e);
    }

    /// <summary>
    /// Both OnSelectionChanged and RaiseSelectionChanged invoke these handlers; AddSelectionChanged
    /// and RemoveSelectionChanged manage them.
    /// </summary>
    private StringEventHandler selectionChanged;
    public void AddSelectionChanged(StringEventHandler handler)
    {
        selectionChanged += handler;
    }

    public void RemoveSelectionChanged(StringEventHandler handler)
    {
        selectionChanged -= handler;
    }

    protected void OnSelectionChanged(StringEventArgs e)
    {
        selectionChanged?.Invoke(this, e);
    }

    protected void RaiseSelectionChanged(string text)
    {
        selectionChanged?.Invoke(this, new StringEventArgs(text));
    }
}
