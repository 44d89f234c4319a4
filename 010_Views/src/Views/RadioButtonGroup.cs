/*
 * Hosts string-labelled radio buttons in a wrap panel and keeps the SelectedIndex dependency
 * property in step with which button is checked. Options come from strings (localized as they are
 * added), a semicolon-separated ItemsText, or enum descriptions. Index changes flow down through
 * ApplyAllProperties, which checks the target button. A click flows up through ButtonChecked,
 * which stores the checked button's position and raises SelectionChanged with its text. Separators
 * share the panel but every index counts only RadioButton children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Group of radio buttons whose items are strings, with helpers that map enum descriptions to items.
/// </summary>
internal sealed class RadioButtonGroup : UserControl
{
    #region Events
    /// <summary>
    /// Event fired when the radio group selection is changed, passing the selected item text.
    /// </summary>
    public event StringEventHandler SelectionChanged;

    protected void RaiseSelectionChanged(StringEventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
    protected void RaiseSelectionChanged(string value)
    {
        SelectionChanged?.Invoke(this, new(value));
    }
    #endregion

    private readonly WrapPanel _wrapPanel = new WrapPanel { Orientation = Orientation.Horizontal };

    public RadioButtonGroup()
    {
        Content = _wrapPanel;
        // Buttons may be added before the control is in the tree, so the stored index is pushed
        // onto them once loading completes.
        Loaded += OnLoaded;
    }

    public void AddOption(string text)
    {
        // The label is localized before display, so later lookups by text see the localized label,
        // not the text passed in.
        RadioButton radioButton = ControlFactory.CreateLabeledRadioButton(Localizer.Localize(text), _itemMargin, HorizontalAlignment.Left, VerticalAlignment.Center, ButtonChecked);
        _wrapPanel.Children.Add(radioButton);
    }

    /// <summary>
    /// Caller-supplied buttons must have a TextBlock as Content, because every text lookup casts
    /// it.
    /// </summary>
    public void AddButton(RadioButton item)
    {
        item.Margin = _itemMargin;
        item.Checked += ButtonChecked;
        _wrapPanel.Children.Add(item);
    }

    public void AddSeparator()
    {
        Separator separator = new Separator() { Margin = new Thickness(5) };
        _wrapPanel.Children.Add(separator);
    }

    /// <summary>
    /// Removes only radio buttons and detaches their handler; separators stay and SelectedIndex is
    /// unchanged.
    /// </summary>
    public void ClearButtons()
    {
        foreach (RadioButton radioButton in GetButtons())
        {
            radioButton.Checked -= ButtonChecked;
            _wrapPanel.Children.Remove(radioButton);
        }
    }

    /// <summary>
    /// When the SelectedIndex setter causes the check, the stored index already equals the found
    /// one, so this returns early and no second event is raised.
    /// </summary>
    private void ButtonChecked(object sender, EventArgs args)
    {
        int selectedIndex = FindSelectedIndex();
        if (SelectedIndex == selectedIndex)
        {
            return;
        }

        SelectedIndex = selectedIndex;
        RadioButton radioButton = (RadioButton)sender;
        TextBlock tb = (TextBlock)radioButton.Content;
        RaiseSelectionChanged(tb.Text);
    }

    #region Utility methods
    /// <summary>
    /// Reading joins the localized labels with Globals.RadioButtonGroupItemsSeparator; writing
    /// splits on ';' and rebuilds the buttons.
    /// </summary>
    public string ItemsText
    {
        get
        {
            return string.Join(Globals.RadioButtonGroupItemsSeparator, GetOptions());
        }
        set
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            // Clearing removes every child, including separators and buttons from AddButton.
            _wrapPanel.Children.Clear();
            if (!string.IsNullOrEmpty(value))
            {
                string[] array = value.Split(';');
                foreach (string item in array)
                {
                    AddOption(item);
                }
            }
            // Re-applies the stored index to the new buttons, e.g. SelectedIndex 1 with "A;B;C"
            // checks B.
            ApplyAllProperties(SelectedIndex);
        }
    }

    public string[] GetOptions()
    {
        return GetButtons().Select(b => ((TextBlock)b.Content).Text).ToArray();
    }

    public void SetOptions(string[] items)
    {
        if (WpfUtil.IsDesignMode())
        {
            return;
        }
        _wrapPanel.Children.Clear();
        if (!CollectionUtil.IsListNullOrEmpty(items))
        {
            foreach (var item in items)
            {
                AddOption(item);
            }
        }
        ApplyAllProperties(SelectedIndex);
    }

    /// <summary>
    /// Returns an empty string for -1 or any index at or past the button count; GetSelectedText
    /// relies on this when nothing is selected.
    /// </summary>
    public string GetOptionText(int index)
    {
        if(NumberUtil.IsBetween(index, 0, GetButtons().Count - 1, true, true))
        {
            return (((TextBlock)GetButtons()[index].Content).Text);
        }
        return string.Empty;
    }

    public string GetSelectedText()
    {
        return GetOptionText(SelectedIndex);
    }

    /// <summary>
    /// Throws SystemFailureException when nothing is selected or the label matches no description
    /// of T.
    /// </summary>
    public T GetSelectedEnum<T>() where T : Enum
    {
        string selectedText = GetSelectedText();
        if (string.IsNullOrEmpty(selectedText))
        {
            throw new SystemFailureException("Failed to get selected enum text");
        }

        object selected = LocalizedEnumUtil.GetEnumFromDescription(selectedText, typeof(T));
        return selected == null
               ? throw new SystemFailureException($"Can't get item {typeof(T).FullName} from RadioButtonGroup item text \"{selectedText}\"")
               : (T)selected;
    }

    public void SetSelectedEnum<T>(T value) where T : Enum
    {
        // A description with no matching button gives -1, which unchecks every button.
        int index = IndexOfOption(LocalizedEnumUtil.GetEnumDescription(value));
        SelectedIndex = index;
    }

    /// <summary>
    /// Unlike GetOptionText, an out-of-range index throws, and the text is not localized.
    /// </summary>
    public void SetOptionText(int index, string text)
    {
        ((TextBlock)(GetButtons()[index].Content)).Text = text;
    }

    public int IndexOfOption(string text)
    {
        return Array.IndexOf(GetOptions(), text);
    }

    public bool TrySetOptionText(string text, string newText)
    {
        int index = IndexOfOption(text);
        if (index >= 0)
        {
            SetOptionText(index, newText);
            return true;
        }

        return false;
    }

    public List<RadioButton> GetButtons() => _wrapPanel.Children.OfType<RadioButton>().ToList();

    public Orientation ButtonOrientation
    {
        get => _wrapPanel.Orientation;
        set => _wrapPanel.Orientation = value;
    }

    /// <summary>
    /// Falls back to the first button when the stored index is -1 or past the last button; does
    /// nothing with no buttons.
    /// </summary>
    public void FocusSelected()
    {
        if (SelectedIndex > -1 && SelectedIndex < GetButtons().Count)
        {
            GetButtons()[SelectedIndex].Focus();
        }
        else
        {
            if (GetButtons().Count > 0)
            {   // try first
                GetButtons()[0].Focus();
            }
        }
    }

    /// <summary>
    /// Hides every description of T that matches one of the given members; a null or empty array
    /// shows them all.
    /// </summary>
    public void SetEnumOptionsExcept<T>(T[] items) where T : Enum
    {
        List<string> filteredList = [];
        if (!CollectionUtil.IsListNullOrEmpty(items))
        {
            foreach (var item in items)
            {
                filteredList.Add(LocalizedEnumUtil.GetEnumDescription(item));
            }
        }
        List<string> itemTexts = [];
        foreach (string item in LocalizedEnumUtil.GetEnumDescriptions<T>())
        {
            if (!filteredList.Contains(item))
            {
                itemTexts.Add(item);
            }
        }
        SetOptions(itemTexts.ToArray());
    }

    /// <summary>
    /// Uses the numeric value of selected as the button position: a member with value 2 checks the
    /// third option, and a value past the last option leaves the buttons as SetOptions left them.
    /// </summary>
    public void SetEnumOptions<T>(T selected) where T : Enum
    {
        // do not filter
        SetOptions(LocalizedEnumUtil.GetEnumDescriptions<T>());
        // set selected
        SelectedIndex = Convert.ToInt32(selected);
        ApplyAllProperties(SelectedIndex);
    }

    public void SetEnumOptionsWithSelection<T>(T selected, T[] filterIfUnselected) where T : Enum
    {
        // If selected is itself in filterIfUnselected, its label is gone and no button ends up
        // checked.
        SetEnumOptionsExcept(filterIfUnselected);
        SetSelectedEnum(selected);
    }
    #endregion

    #region Addon tag values storage
    public object GetSelectedTag()
    {
        // Reads checked states, not SelectedIndex; returns null when nothing is checked and throws
        // if two buttons are checked.
        return GetButtons().SingleOrDefault(b => b.IsChecked ?? false)?.Tag;
    }

    public void SelectByTag(object tag)
    {
        // Tags are compared with Equals, so an equal but distinct boxed value or string matches.
        // Two buttons with the same tag make SingleOrDefault throw.
        RadioButton toSet = GetButtons().SingleOrDefault(b => Equals(b.Tag, tag));
        if (toSet != null)
        {   // Set it first for UI display, will trigger value event too.
            (GetButtons()).Except([toSet]).ToList().ForEach(button => button.IsChecked = false);
            toSet.IsChecked = true;
        }
        else
        {
            // With no matching tag the index becomes -1, which unchecks every button.
            SelectedIndex = -1;
        }
    }
    #endregion

    #region Margin
    public Thickness ButtonMargin
    {
        get => _itemMargin;
        set
        {
            _itemMargin = value;
            GetButtons().ForEach(r => r.Margin = _itemMargin);
        }
    }
    private Thickness _itemMargin = new Thickness(5);
    #endregion

    #region Chained DependencyProperty
    /// <summary>
    /// Defaults to 0, so the first option is checked once buttons exist; two-way by default, so
    /// indexes stored by ButtonChecked reach a bound source.
    /// </summary>
    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
        nameof(SelectedIndex),
        typeof(int),
        typeof(RadioButtonGroup),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

    private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        RadioButtonGroup b = (RadioButtonGroup)d;
        int newSelectedIndex = (int)e.NewValue;
        b.ApplyAllProperties(newSelectedIndex);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set
        {
            // When the value changes, SetValue also runs OnSelectedIndexChanged, so
            // ApplyAllProperties can run twice; each time the stored index already equals value.
            SetValue(SelectedIndexProperty, value);
            ApplyAllProperties(value);
        }
    }
    #endregion

    /// <summary>
    /// Negative unchecks all, an in-range index unchecks the rest and then checks the target, and
    /// an index past the last button changes nothing.
    /// </summary>
    public void ApplyAllProperties(int newSelectedIndex)
    {
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // Compared before the buttons change, because checking one fires ButtonChecked, which may
        // store the new index. The event fires here only when a caller passes an index different
        // from the stored one.
        bool selectedChanged = SelectedIndex != newSelectedIndex;

        if (newSelectedIndex < 0)
        {
            GetButtons().ForEach(b => b.IsChecked = false);
        }
        else if (GetButtons().Count >= newSelectedIndex + 1)
        {
            // With three buttons, index 2 passes the count check (3 >= 3) and checks the third;
            // index 3 fails it (3 >= 4).
            RadioButton toCheck = GetButtons()[newSelectedIndex];
            if (toCheck != null)
            {   // Set it first for UI display, will trigger value event too.
                (GetButtons()).Except([toCheck]).ToList().ForEach(button => button.IsChecked = false);
                toCheck.IsChecked = true;
            }
        }

        if (selectedChanged)
        {
            // An index outside the buttons sends an empty string.
            RaiseSelectionChanged(new StringEventArgs(GetOptionText(newSelectedIndex)));
        }
    }

    /// <summary>
    /// SingleOrDefault throws if two buttons are checked at once.
    /// </summary>
    public int FindSelectedIndex()
    {
        RadioButton selected = GetButtons().SingleOrDefault(b => b.IsChecked ?? false);
        if (selected == null)
        {
            return -1;
        }
        else
        {
            return GetButtons().IndexOf(selected);
        }
    }

    // Remember new selected item index, even without ButtonChecked
    protected override void OnLostFocus(RoutedEventArgs e)
    {
        // A group with nothing checked stores -1 here.
        SelectedIndex = FindSelectedIndex();
        base.OnLostFocus(e);
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        ApplyAllProperties(SelectedIndex);
    }
}
