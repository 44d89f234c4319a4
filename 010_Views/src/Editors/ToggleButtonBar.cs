using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Orientation = System.Windows.Controls.Orientation;

namespace Editors
{
    /// <summary>
    /// This is a single-choice bar of toggle buttons laid out in a WrapPanel inside a Border.
    /// _checkedIndex is -1 while nothing is selected, and indices count only ToggleButton children,
    /// in insertion order.
    /// </summary>
    internal sealed class ToggleButtonBar : UserControl
    {
        private readonly Border _border = new Border { CornerRadius = new CornerRadius(3) };
        private readonly WrapPanel _wrapPanel = new WrapPanel { Orientation = Orientation.Horizontal };
        private int _checkedIndex = -1;
        /// <summary>
        /// FindResource throws if this key cannot be found when a button is added.
        /// </summary>
        private string _templateName = ResourceStrings.Get(-272419773);

        #region Constructor, Methods, Events

        public ToggleButtonBar()
        {
            Background = Brushes.Transparent;
            Content = _border;
            _border.Child = _wrapPanel;
        }

        public void AddButton(string toolTip, object content, double? width, double? height, object tag)
        {
            // If no content is specified, create text content with the tooltip in it.
            if (content == null)
                content = new TextBlock
                {
                    Text = toolTip
                };

            var radioButton = new ToggleButton
            {
                Content = content,
                ToolTip = toolTip,
                Padding = new Thickness(5),
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Template = (ControlTemplate) FindResource(_templateName),
                Tag = tag
            };

            if (width.HasValue)
                radioButton.Width = width.Value;
            if (height.HasValue)
                radioButton.Height = height.Value;

            // When the radio button is checked, we need to call the OnSelectionChanged
            // method so that our event can be raised. Also, we need to make sure that
            // all other radio buttons are unchecked.
            radioButton.Checked += OnRadioButtonChecked;

            // If the user re-selects the already selected radio button, it stays checked.
            radioButton.Click += OnRadioButtonClick;

            _wrapPanel.Children.Add(radioButton);
        }

        public void AddImageButton(string toolTip, ImageSource content, double? width, double? height, bool mode, Orientation orientation, object tag)
        {
            var label = new SeriesPicker
            {
                Image = content,
                Icon = content,
                Padding = new Thickness(5),
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            label.SetImageOrientation(orientation);
            label.Template = (ControlTemplate) FindResource(_templateName);
            label.Tag = tag;

            if (width.HasValue)
                label.Width = width.Value;
            if (height.HasValue)
                label.Height = height.Value;

            // With mode set, the tool tip text is shown on the button itself; otherwise it appears
            // only as a tool tip.
            if (mode)
                label.SetText(toolTip);
            else
                label.ToolTip = toolTip;

            // When the ToggleButton is checked, we need to call the OnSelectionChanged
            // method so that our event can be raised. Also, we need to make sure that
            // all other ToggleButton controls are unchecked.
            label.Checked += OnRadioButtonChecked;

            // If the user re-selects the already selected ToggleButton control, it stays checked.
            label.Click += OnRadioButtonClick;

            _wrapPanel.Children.Add(label);
        }

        public void ClearButtons()
        {
            // Handlers are detached before removal so removed buttons no longer call back into
            // this bar.
            GetButtons().ForEach(DetachToggleHandlers);
            _wrapPanel.Children.Clear();
            _checkedIndex = -1;
        }

        public int GetButtonCount()
        {
            return _wrapPanel.Children.Count;
        }

        public void UncheckAll()
        {
            GetButtons().ForEach(UncheckToggle);
        }

        private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var index = GetButtons().IndexOf((ToggleButton)sender);
            SelectIndex(index);
        }

        /// <summary>
        /// A ToggleButton flips its state before Click is raised, so forcing it back to true keeps
        /// a click on the selected button from clearing it. That re-check raises Checked again,
        /// which SelectIndex ignores because the index is unchanged.
        /// </summary>
        private void OnRadioButtonClick(object sender, RoutedEventArgs e)
        {
            ((ToggleButton) sender).IsChecked = true;
        }

        public List<ToggleButton> GetButtons()
        {
            return _wrapPanel.Children.OfType<ToggleButton>().ToList();
        }

        public Orientation GetOrientation()
        {
            return _wrapPanel.Orientation;
        }

        public void SetOrientation(Orientation orientation)
        {
            _wrapPanel.Orientation = orientation;
        }

        public void FocusSelected()
        {
            // Focus the checked radio button, or else the first one, so that pressing tab allows you to cycle
            // through all radio buttons, or you can use the arrow keys.
            if (GetSelectedIndex() > -1)
            {
                GetButtons()[GetSelectedIndex()].Focus();
            }
            else if (GetButtons().Any())
            {
                GetButtons()[0].Focus();
            }
        }

        public int GetSelectedIndex()
        {
            return _checkedIndex;
        }

        public void SelectIndex(int value)
        {
            if (_checkedIndex == value)
            {
                return;
            }

            // A value of -1 or past the last button throws from the list indexer.
            var checkedToggle = GetButtons()[value];
            if (checkedToggle != null)
            {
                // Make sure that all other items are unchecked.
                GetButtons().Except(new[] {checkedToggle}).ToList().ForEach(UncheckToggle);
                // The handler is detached while checking so Checked does not re-enter SelectIndex
                // and raise SelectionChanged twice for one selection.
                checkedToggle.Checked -= OnRadioButtonChecked;
                checkedToggle.IsChecked = true;
                checkedToggle.Checked += OnRadioButtonChecked;
            }

            // The index is stored before the event so handlers see the new value through
            // GetSelectedIndex.
            _checkedIndex = value;
            OnSelectionChanged(EventArgs.Empty);
        }

        public object GetSelectedTag()
        {
            return GetSelectedIndex() != -1 ? GetButtons()[GetSelectedIndex()].Tag : null;
        }

        public void SelectByTag(object tag)
        {
            // Tags are compared by reference, so an equal but separately created value does not
            // match. More than one button with the same tag throws, and if none matches nothing
            // changes.
            var checkedToggle = GetButtons().SingleOrDefault(x => x.Tag == tag);
            if (checkedToggle != null)
            {
                GetButtons().Except(new[] { checkedToggle }).ToList().ForEach(UncheckToggle);
                // The Checked handler stays attached here, so a newly checked button updates the
                // index and raises SelectionChanged through SelectIndex.
                checkedToggle.IsChecked = true;
            }
        }

        public bool ShowBorder
        {
            set
            {
                _border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
                _border.Padding = value ? new Thickness(1) : new Thickness(0);
            }
        }

        public Brush FrameBrush
        {
            set { _border.BorderBrush = value; }
        }

        public Brush FrameBackground
        {
            set { _border.Background = value; }
        }

        public string ButtonTemplateKey
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                // The new template is applied to buttons already in the bar. A missing key throws
                // before any of them change.
                var template = (ControlTemplate) FindResource(_templateName);
                GetButtons().ForEach(toggle => toggle.Template = template);
            }
        }

        public string ButtonNames
        {
            set
            {
                if (WpfUtil.IsDesignMode())
                    // Breaks XAML designer when user selects this control.
                    return;

                _wrapPanel.Children.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    // Each entry becomes a text button, so "Left;Right" gives two. Empty entries,
                    // as in "A;;B", still produce a button with no text.
                    foreach (var toggle in value.Split(';'))
                    {
                        AddButton(toggle, null, null, null, null);
                    }
                }
            }
        }

        public event EventHandler SelectionChanged;

        private void DetachToggleHandlers(ToggleButton radioButton)
        {
            radioButton.Checked -= OnRadioButtonChecked;
            radioButton.Click -= OnRadioButtonClick;
        }

        private void UncheckToggle(ToggleButton radioButton)
        {
            // Need to explicitly remove the events to avoid index being set to -1 afterwards,
            // because SELECTION should remain applied!                                      
            radioButton.Checked -= OnRadioButtonChecked;
            radioButton.IsChecked = false;
            radioButton.Checked += OnRadioButtonChecked;
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        #endregion
    }
}
