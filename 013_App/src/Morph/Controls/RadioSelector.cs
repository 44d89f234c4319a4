/*
 * Turns a semicolon-separated or array list of option texts into a horizontal wrap of radio
 * buttons, and keeps the two-way bindable SelectedIndex in step with whichever button is checked.
 * Options, OptionsArray and InitWithEnum rebuild the buttons and then reapply the current
 * SelectedIndex to them. Clicking a button, losing focus or setting the property all end in
 * SetSelectedIndex, which checks one button and unchecks the rest. Indexes count radio buttons
 * only, so separators added with AddSeparator never shift them. SelectionChanged carries the text
 * of the newly selected option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
    internal class RadioSelector : UserControl
    {
        /// <summary>
        /// Defaults to 0, so the first button is checked once buttons exist; the change callback
        /// pushes every new value into the buttons' check state.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register
            ("SelectedIndex", typeof(int), typeof(RadioSelector), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (OnSelectedIndexChanged)));

        private WrapPanel _panel = new WrapPanel() { Orientation = Orientation.Horizontal };

        private Thickness _radioButtonMargin = new Thickness(5);

        public RadioSelector()
        {
            Content = _panel;
            // Reapplies the index to the buttons present at load time, which covers an index set
            // before any buttons were added.
            Loaded += (s,e) => SetSelectedIndex(SelectedIndex);
        }

        public void AddRadioButton(string text)
        {
            // New buttons start unchecked; rb_Checked is wired in so that user clicks flow back
            // into SelectedIndex.
            RadioButton radioButton = ControlFactories.CreateRadioButtonWithTextBlock(text, _radioButtonMargin, HorizontalAlignment.Left, VerticalAlignment.Center, rb_Checked);
            _panel.Children.Add(radioButton);
        }

        public void AddSeparator()
        {
            Separator separator = new Separator() { Margin = new Thickness(5) };
            _panel.Children.Add(separator);
        }

        private void rb_Checked(object sender, EventArgs e)
        {
            // Reads the index from the buttons' check state rather than from the sender, so it
            // matches what GetSelectedIndex reports everywhere else.
            int index = GetSelectedIndex();
            if (SelectedIndex == index) return;

            // Assigning SelectedIndex runs SetSelectedIndex through OnSelectedIndexChanged, which
            // raises nothing because the two are then equal; the change is reported once below.
            SelectedIndex = index;

            // Relies on the factory having given each button a TextBlock as its content; the same
            // cast is used by every text accessor here.
            TextBlock tb = (TextBlock)((RadioButton)sender).Content;
            OnSelectionChanged(tb.Text);
        }

        public string Options
        {
            get
            {
                // Texts that themselves contain ';' come back as several options if the result is
                // assigned to Options again.
                return string.Join(";", OptionsArray);
            }
            set
            {
                if (WpfUtil.IsDesignMode())
                    return;

                // Replacing the options removes the old buttons but keeps SelectedIndex, which is
                // applied again to the new buttons (none is checked if it is past the new list).
                _panel.Children.Clear();

                if (!string.IsNullOrEmpty(value))
                {
                    foreach (string text in value.Split(';'))
                        AddRadioButton(text);
                }

                SetSelectedIndex(SelectedIndex);
            }
        }

        public string[] OptionsArray
        {
            get
            {
                // Built from RadioButtons, so separators are skipped and position i matches
                // selection index i.
                return RadioButtons.Select(obj => ((TextBlock)obj.Content).Text).ToArray();
            }
            set
            {
                if (WpfUtil.IsDesignMode())
                    return;

                _panel.Children.Clear();

                if (!value.IsListNullOrEmpty())
                {
                    foreach (string text in value)
                        AddRadioButton(text);
                }

                SetSelectedIndex(SelectedIndex);
            }
        }

        public string GetOption(int index)
        {
            // An index outside 0..Count-1, including -1 for "nothing selected", yields an empty
            // string instead of throwing.
            if (NumberUtil.IsBetween(index, 0, RadioButtons.Count - 1))
                return ((TextBlock)RadioButtons[index].Content).Text;

            return string.Empty;
        }

        public void SetOption(int index, string text)
        {
            // No range check here: the index must name an existing radio button.
            TextBlock tb = (TextBlock)RadioButtons[index].Content;
            tb.Text = text;
        }

        public int FindOption(string text)
        {
            // Exact, case-sensitive match; returns the first matching position, or -1 if none
            // matches.
            return Array.IndexOf(OptionsArray, text);
        }

        public bool RenameOption(string text, string newText)
        {
            int index = FindOption(text);

            if (index >= 0)
            {
                SetOption(index, newText);
                return true;
            }

            return false;
        }

        public List<RadioButton> RadioButtons
        {
            get
            {
                // Builds a fresh list on each call, so loops that read it repeatedly filter the
                // panel's children every time.
                return _panel.Children.OfType<RadioButton>().ToList();
            }
        }

        public Orientation Orientation
        {
            get
            {
                return _panel.Orientation;
            }
            set
            {
                _panel.Orientation = value;
            }
        }

        public event StringEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(StringEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnSelectionChanged(string value)
        {
            SelectionChanged?.Invoke(this, new StringEventArgs(value));
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Writes the checked button's position, or -1 if none is checked, back to the bound
            // property when focus leaves the control.
            SelectedIndex = GetSelectedIndex();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Focuses the selected button when the index is in range; otherwise the first button, and
        /// nothing if there are none.
        /// </summary>
        public void Focus()
        {
            if (SelectedIndex > -1 && SelectedIndex < RadioButtons.Count)
            {
                RadioButtons[SelectedIndex].Focus();
                return;
            }

            if (RadioButtons.Any())
                RadioButtons[0].Focus();
        }

        public void InitWithEnum<T>()
        {
            OptionsArray = EnumUtil.GetEnumDescriptions<T>();
        }

        public void InitWithEnum<T>(T selectedValue)
        {
            OptionsArray = EnumUtil.GetEnumDescriptions<T>();
            // The enum's numeric value is used as the button index, so a value of 2 selects the
            // third description.
            SelectedIndex = Convert.ToInt32(selectedValue);
            SetSelectedIndex(SelectedIndex);
        }

        public Thickness RadioButtonMargin
        {
            get
            {
                return _radioButtonMargin;
            }
            set
            {
                _radioButtonMargin = value;

                RadioButtons.ForEach(rb =>
                {
                    rb.Margin = _radioButtonMargin;
                });
            }
        }

        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RadioSelector ctl = (RadioSelector)obj;
            // Runs after the property already holds the new value, so the SetSelectedIndex it
            // calls sees them as equal and raises no event.
            ctl.SetSelectedIndex((int)args.NewValue);
        }

        public int SelectedIndex
        {
            get
            {
                return (int)GetValue(SelectedIndexProperty);
            }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Changes only the buttons' check state, never the SelectedIndex property itself. Example:
        /// with SelectedIndex 0, calling this with 2 checks the third button, raises
        /// SelectionChanged with the third text, and leaves the property at 0.
        /// </summary>
        public void SetSelectedIndex(int value)
        {
            if (WpfUtil.IsDesignMode())
                return;

            // Computed before any button changes, because the Checked handlers that fire below can
            // assign SelectedIndex.
            bool raiseEvent = (SelectedIndex != value);

            if (value < 0)
            {
                RadioButtons.ForEach(rb =>
                {
                    rb.IsChecked = false;
                });
            }
            else if (RadioButtons.Count >= (value + 1))
            {
                // Reached only when value < Count; an index beyond the last button leaves every
                // button as it was.
                RadioButton selected = RadioButtons[value];

                if (selected != null)
                {
                    RadioButtons
                    .Except(new[] { selected })
                    .ToList().ForEach(rb =>
                    {
                        rb.IsChecked = false;
                    });

                    selected.IsChecked = true;
                }
            }

            // GetOption turns a negative index into an empty string, so clearing the selection
            // reports "".
            if (raiseEvent && SelectedIndex != value)
                OnSelectionChanged(new StringEventArgs(GetOption(value)));
        }

        public int GetSelectedIndex()
        {
            // Returns -1 when no button is checked; SingleOrDefault expects at most one checked
            // button.
            RadioButton rb = RadioButtons.SingleOrDefault(obj => obj.IsChecked == true);

            if (rb != null)
                return RadioButtons.IndexOf(rb);

            return -1;
        }
    }
}
