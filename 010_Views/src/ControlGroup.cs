using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Groups a named list of UI elements and raises a change event when any of them acts.
/// </summary>
public class ControlGroup
{
    private bool m_enabled;
    private bool m_visible;
    private bool m_checked;
    private ObjectEventHandler? m_actionRequested;
    private string m_name = string.Empty;
    private List<UIElement> m_elements = [];
    private List<KeyGesture> m_keyGestures = [];

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlGroup" /> class.
    /// </summary>
    public ControlGroup()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlGroup" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="elements">The elements.</param>
    /// <param name="keyGestures">The key gestures.</param>
    public ControlGroup(string name, List<UIElement> elements, List<KeyGesture> keyGestures = null!)
    {
        this.Name = name;
        this.SetControls(elements);
        if (keyGestures != null)
        {
            this.SetGestures(keyGestures);
        }

        // Events are bound only by this constructor; the parameterless one leaves the group
        // unbound until BindControlEvents is called.
        this.BindControlEvents();
    }

    #endregion Public Constructors

    #region Public Properies

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string Name
    {
        get
        {
            return m_name;
        }

        private set
        {
            m_name = value;
        }
    }

    /// <summary>
    /// Gets the elements.
    /// </summary>
    public List<UIElement> GetControls()
    {
        return m_elements;
    }

    private void SetControls(List<UIElement> value)
    {
        m_elements = value;
    }

    /// <summary>
    /// Gets the key gestures.
    /// </summary>
    public List<KeyGesture> GetGestures()
    {
        return m_keyGestures;
    }

    public void SetGestures(List<KeyGesture> value)
    {
        m_keyGestures = value;
    }

    #endregion Public Properies

    #region Public Methods

    /// <summary>
    /// Subscribes to the events of the grouped elements.
    /// </summary>
    protected virtual void BindControlEvents()
    {
        // Each element is wired to at most one handler, chosen by the first matching case, so a
        // subclass of an earlier type never reaches a later case; unknown types are ignored.
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            foreach (UIElement element in this.GetControls())
            {
                switch (element)
                {
                    case ImageButton imageButton:
                        imageButton.Click += new RoutedEventHandler(OnActionRequested);
                        break;

                    case IconLabel iconLabel:
                        iconLabel.Click += new RoutedEventHandler(OnActionRequested);
                        break;

                    case System.Windows.Controls.Button button:
                        button.Click += new RoutedEventHandler(OnActionRequested);
                        break;

                    case System.Windows.Controls.MenuItem menuItem:
                        menuItem.Click += new RoutedEventHandler(OnActionRequested);
                        break;

                    case GroupedComboBox comboBox:
                        comboBox.SelectionChanged += OnSelectionChanged;
                        break;

                    // Both Checked and Unchecked are handled so that either change raises the
                    // event.
                    case System.Windows.Controls.CheckBox checkBox:
                        checkBox.Checked += OnCheckBoxCheckChanged;
                        checkBox.Unchecked += OnCheckBoxCheckChanged;
                        break;

                    case System.Windows.Controls.TextBox textBox:
                        textBox.TextChanged += OnTextChanged;  
                        break;

                    case System.Windows.Controls.Image image:
                        image.MouseDown += OnImageMouseDown;
                        break;

                    case LinkTextBlock linkTextBlock:
                        linkTextBlock.Clicked += new RoutedEventHandler(OnActionRequested);
                        break;

                    case RadioButtonGroup radioButtonGroup:
                        radioButtonGroup.SelectionChanged += OnRadioButtonSelectionChanged;
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes from the events of the grouped elements.
    /// </summary>
    public virtual void UnbindControlEvents()
    {
        // Must mirror BindControlEvents case for case, or a handler stays attached and keeps the
        // group alive.
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            foreach (UIElement element in this.GetControls())
            {
                switch (element)
                {
                    case ImageButton imageButton:
                        imageButton.Click -= OnActionRequested;
                        break;

                    case IconLabel iconLabel:
                        iconLabel.Click -= OnActionRequested;
                        break;

                    case System.Windows.Controls.Button button:
                        button.Click -= OnActionRequested;
                        break;

                    case System.Windows.Controls.MenuItem menuItem:
                        menuItem.Click -= OnActionRequested;
                        break;

                    case GroupedComboBox comboBox:
                        comboBox.SelectionChanged -= OnSelectionChanged;
                        break;

                    case System.Windows.Controls.CheckBox checkBox:
                        checkBox.Checked -= OnCheckBoxCheckChanged;
                        checkBox.Unchecked -= OnCheckBoxCheckChanged;
                        break;

                    case System.Windows.Controls.TextBox textBox:
                        textBox.TextChanged -= OnTextChanged;
                        break;

                    case System.Windows.Controls.Image image:
                        image.MouseDown -= OnImageMouseDown;
                        break;

                    case LinkTextBlock linkTextBlock:
                        linkTextBlock.Clicked -= OnActionRequested;
                        break;

                    case RadioButtonGroup radioButtonGroup:
                        radioButtonGroup.SelectionChanged -= OnRadioButtonSelectionChanged;
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Writes a value to the grouped elements that can show one.
    /// </summary>
    /// <param name="newValue">The value to show.</param>
    public virtual void SetControlValue(object newValue)
    {
        // Assigning values here fires the same element events, so listeners receive a change
        // notice for a programmatic update too.
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            foreach (UIElement element in this.GetControls())
            {
                switch (element)
                {
                    case GroupedComboBox comboBox:
                        comboBox.SelectedItem = newValue;
                        break;

                    case System.Windows.Controls.CheckBox checkBox:
                        // Convert.ToBoolean and Convert.ToInt32 throw on values they cannot
                        // convert; null becomes false and 0.
                        checkBox.IsChecked = Convert.ToBoolean(newValue);
                        break;

                    case System.Windows.Controls.TextBox textBox:
                        textBox.Text = newValue?.ToString();
                        break;

                    case RadioButtonGroup radioButtonGroup:
                        radioButtonGroup.SelectedIndex = Convert.ToInt32(newValue);
                        break;

                    default:
                        break;
                }
            }
        }
    }

    protected virtual void OnActionRequested(object sender, RoutedEventArgs e)
    {
        // Click-type events carry no value, so listeners get null.
        this.OnChanged(new ObjectEventArgs(null!));
    }

    protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var element = (GroupedComboBox)sender;
        this.OnChanged(new ObjectEventArgs(element.SelectedItem));
    }

    /// <summary>
    /// Called when the <see cref="System.Windows.Controls.TextBox.Text" /> value has changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    protected virtual void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        var element = (System.Windows.Controls.TextBox)sender;
        this.OnChanged(new ObjectEventArgs(element.Text));
    }

    /// <summary>
    /// Called when the image is selected.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    protected virtual void OnImageMouseDown(object sender, MouseButtonEventArgs e)
    {
        this.OnChanged(new ObjectEventArgs(null!));
    }

    /// <summary>
    /// Called when the check-box check mark has changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void OnCheckBoxCheckChanged(object sender, RoutedEventArgs e)
    {
        var element = (System.Windows.Controls.CheckBox)sender;
        var isChecked = element.IsChecked;
        // An indeterminate check box is reported as false.
        this.OnChanged(new ObjectEventArgs(isChecked.GetValueOrDefault()));
    }

    /// <summary>
    /// Called when the selection of a radio button group has changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void OnRadioButtonSelectionChanged(object sender, StringEventArgs e)
    {
        this.OnChanged(new ObjectEventArgs(e.Value));
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="string" /> that represents this instance.</returns>
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Gets whether the group is enabled.
    /// </summary>
    public bool GetEnabled()
    {
        return m_enabled;
    }

    /// <summary>
    /// Sets whether the group is enabled.
    /// </summary>
    public void SetEnabled(bool value)
    {
        // The stored flag is updated even when there are no elements, so the getter always
        // reflects the last call.
        m_enabled = value;
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            WpfUtil.EnableControls(m_enabled, this.GetControls().ToArray());
        }
    }

    /// <summary>
    /// Gets whether the group is visible.
    /// </summary>
    public bool GetVisible()
    {
        return m_visible;
    }

    /// <summary>
    /// Sets whether the group is visible.
    /// </summary>
    public void SetVisible(bool value)
    {
        m_visible = value;
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            WpfUtil.SetVisibility(m_visible, this.GetControls().ToArray());
        }
    }

    /// <summary>
    /// Gets whether the group is checked.
    /// </summary>
    public bool GetChecked()
    {
        return m_checked;
    }

    /// <summary>
    /// Sets whether the group is checked; menu items follow this state.
    /// </summary>
    public void SetChecked(bool value)
    {
        m_checked = value;
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            // Only menu items show the checked state; check boxes in the group are left unchanged.
            foreach (var menuItem in this.GetControls().OfType<System.Windows.Controls.MenuItem>())
            {
                menuItem.IsChecked = m_checked;
            }
        }
    }

    public void AddChangedHandler(ObjectEventHandler value)
    {
        // Lock-free add: the combined delegate is stored only if no other thread replaced the
        // field meanwhile; otherwise the loop retries with the newer value.
        ObjectEventHandler? current = this.m_actionRequested;
        while (true)
        {
            var combined = (ObjectEventHandler?)Delegate.Combine(current, value);
            var previous = Interlocked.CompareExchange(ref this.m_actionRequested, combined, current);
            if (previous == current)
            {
                break;
            }

            current = previous;
        }
    }

    public void RemoveChangedHandler(ObjectEventHandler value)
    {
        ObjectEventHandler? current = this.m_actionRequested;
        while (true)
        {
            // Removing a handler that was never added leaves the list unchanged.
            var remaining = (ObjectEventHandler?)Delegate.Remove(current, value);
            var previous = Interlocked.CompareExchange(ref this.m_actionRequested, remaining, current);
            if (previous == current)
            {
                break;
            }

            current = previous;
        }
    }

    /// <summary>
    /// Raises the change event.
    /// </summary>
    /// <param name="e">The event args.</param>
    protected virtual void OnChanged(ObjectEventArgs e)
    {
        // Copying the field first means a handler removed on another thread cannot make the invoke
        // run on null.
        ObjectEventHandler? actionRequested = this.m_actionRequested;
        actionRequested?.Invoke(this, e);
    }

    #endregion Public Methods
}
