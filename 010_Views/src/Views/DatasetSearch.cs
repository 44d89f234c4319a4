/*
 * Builds a row of toggle buttons that acts as a single-choice selector. Each added button is wired
 * to ItemChecked and button_Click, and checking one unchecks the others, stores its position in
 * _checkedIndex and raises SelectionChanged. The appearance fields are defaults for buttons added
 * later, while the matching property setters also push a new value onto every existing button.
 * Positions are indices into the panel's ToggleButton children, so _checkedIndex only holds while
 * the item list is unchanged, and ClearItems resets it to -1. Template and focus style are looked
 * up by resource key, so those keys must resolve from this control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Util;
namespace Views
{
    internal sealed class DatasetSearch : UserControl
    {
        private readonly Border border = new Border { CornerRadius = new CornerRadius(3) };
        private readonly WrapPanel panel1 = new WrapPanel { Orientation = Orientation.Horizontal };
        /// <summary>
        /// -1 means nothing is selected; any other value is an index into GetToggleButtons().
        /// </summary>
        private int _checkedIndex = -1;
        /// <summary>
        /// Resource keys passed to FindResource for each new button's Template and
        /// FocusVisualStyle; FindResource throws when a key cannot be found.
        /// </summary>
        private string _templateId = "MainCustomizableToggleButtonControlTemplate";
        private string _styleId = "BlueGreenToggleButton";
        /// <summary>
        /// Null leaves new buttons with their inherited font size.
        /// </summary>
        private double? _fontSize;
        private FontWeight _fontWeight = FontWeights.Normal;
        private Thickness _margin = new Thickness(2);
        private Thickness _padding = new Thickness(5);
        /// <summary>
        /// Null leaves each new button with the background its template gives it.
        /// </summary>
        private Brush _buttonsBackground;

        public DatasetSearch() { Background = Brushes.Transparent; Content = border; border.Child = panel1; }

        public void AddItems(string[] texts) { foreach (string s in texts) AddToggle(s, null, null, null, null); }

        /// <summary>
        /// The text is always the tooltip, and it also becomes a TextBlock as content when content
        /// is null. A null width or height leaves that size to layout.
        /// </summary>
        public void AddToggle(string text, object content, double? width, double? height, object tag)
        {
            if (content == null) content = new TextBlock { Text = text };
            ToggleButton button = new ToggleButton { Content = content, ToolTip = text, Padding = _padding, Margin = _margin, FontWeight = _fontWeight, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Template=(ControlTemplate)FindResource(_templateId),Tag=tag,FocusVisualStyle=(Style)FindResource(_styleId)};
            if (_buttonsBackground != null) button.Background = _buttonsBackground;
            if (_fontSize.HasValue) button.FontSize = _fontSize.Value;
            if (width.HasValue) button.Width = width.Value;
            if (height.HasValue) button.Height = height.Value;
            // Checked is the path that updates _checkedIndex and raises SelectionChanged.
            button.Checked += ItemChecked;
            // Click re-checks the button, so clicking the selected button cannot leave the row
            // with nothing checked.
            button.Click += button_Click;
            panel1.Children.Add(button);
        }

        public void AddImageToggle(string text, ImageSource imageSource, ImageSource imageSourceDisabled, ImageSource imageSourceMouseover, double? width, double? height, bool imageHasTooltip, Orientation orientation, object tag)
        {
            ViewToggleButton button = new ViewToggleButton { ImageSource = imageSource };
            button.SetDisabledImage(imageSourceDisabled);
            button.SetMouseOverImage(imageSourceMouseover);
            button.Padding = _padding;
            button.Margin = _margin;
            button.FontWeight = _fontWeight;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.Orientation = orientation;
            button.Template = (ControlTemplate)FindResource(_templateId);
            button.Tag = tag;
            button.FocusVisualStyle = (Style)FindResource(_styleId);
            // Image size comes from the first non-null image in the order disabled, normal,
            // mouse-over. With no images, ImageWidth and ImageHeight stay unset.
            if (imageSourceDisabled != null) { button.ImageWidth = imageSourceDisabled.Width; button.ImageHeight = imageSourceDisabled.Height; }
            else if (imageSource != null) { button.ImageWidth = imageSource.Width; button.ImageHeight = imageSource.Height; }
            else if (imageSourceMouseover != null) { button.ImageWidth = imageSourceMouseover.Width; button.ImageHeight = imageSourceMouseover.Height; }
            if (_buttonsBackground != null) button.Background = _buttonsBackground;
            // On image toggles the default font size goes to TextFontSize, not to FontSize as it
            // does for plain toggles.
            if (_fontSize.HasValue) button.TextFontSize = _fontSize.Value;
            if (width.HasValue) button.Width = width.Value;
            if (height.HasValue) button.Height = height.Value;
            // The text becomes a tooltip on the image alone or on the whole button.
            if (imageHasTooltip) button.ImageSourceTooltip = text;else button.ToolTip = text;
            button.Checked += ItemChecked;
            button.Click += button_Click;
            panel1.Children.Add(button);
        }

        /// <summary>
        /// Passes the same image as both normal and disabled, so sizing comes from it and no
        /// mouse-over image is set.
        /// </summary>
        public void AddImage(string text, ImageSource imageSource, double? width, double? height, bool imageHasTooltip, Orientation orientation, object tag) { AddImageToggle(text, imageSource, imageSource, null, width, height, imageHasTooltip, orientation, tag); }

        /// <summary>
        /// Handlers are detached before removal so dropped buttons stay unreferenced by this
        /// control. _checkedIndex is reset to -1.
        /// </summary>
        public void ClearItems() { GetToggleButtons().ForEach(e => { e.Checked -= ItemChecked; e.Click -= button_Click; }); panel1.Children.Clear(); _checkedIndex = -1; }

        public int GetItemCount() { return panel1.Children.Count; }

        /// <summary>
        /// Unchecking raises no Checked event, so SelectionChanged is not raised here.
        /// </summary>
        public void UncheckAll() { GetToggleButtons().ForEach(e => e.IsChecked = false); _checkedIndex = -1; }

        /// <summary>
        /// Finds the sender's index among the current toggle buttons. SetSelectedIndex ignores that
        /// index when it equals _checkedIndex, which is what happens when button_Click re-checks
        /// the already selected button.
        /// </summary>
        private void ItemChecked(object sender, RoutedEventArgs e) { int index = GetToggleButtons().IndexOf((ToggleButton)sender); SetSelectedIndex(index); }

        /// <summary>
        /// ToggleButton toggles before raising Click, so a click on a checked button first unchecks
        /// it. Setting IsChecked back to true keeps one button selected and raises Checked again.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e) { ((ToggleButton)sender).IsChecked = true; }

        public List<ToggleButton> GetToggleButtons() { return panel1.Children.OfType<ToggleButton>().ToList(); }

        public Orientation GetOrientation() { return panel1.Orientation; }

        public void SetOrientation(Orientation orientation) { panel1.Orientation = orientation; }

        public bool ShowBorder { set { border.BorderThickness = value ? new Thickness(1) : new Thickness(0); border.Padding = value ? new Thickness(1) : new Thickness(0); } }

        public new Brush BorderBrush { set { border.BorderBrush = value; } }
        public Brush PanelBackground { set { border.Background = value; } }
        public Brush ButtonsBackground { get { return _buttonsBackground;} set { _buttonsBackground = value;GetToggleButtons().ForEach(e => e.Background = _buttonsBackground); } }
        public string ButtonTemplateKey { get { return _templateId; } set { _templateId = value; var template = (ControlTemplate)FindResource(_templateId); GetToggleButtons().ForEach(e => e.Template = template); } }
        public string FocusStyleKey { get { return _styleId; } set { _styleId = value; var style = (Style)FindResource(_styleId); GetToggleButtons().ForEach(e=>e.FocusVisualStyle = style); } }
        /// <summary>
        /// Setting null only changes the default; existing buttons keep their font size.
        /// </summary>
        public double? ItemFontSize { get { return _fontSize; } set { _fontSize = value; if(_fontSize.HasValue) GetToggleButtons().ForEach(e => e.FontSize = _fontSize.Value); } }
        public FontWeight ItemFontWeight { get { return _fontWeight; } set { _fontWeight = value; GetToggleButtons().ForEach(e => e.FontWeight = _fontWeight); } }
        public Thickness ItemMargin { get { return _margin; } set { _margin = value; GetToggleButtons().ForEach(SetMargins); } }
        public Thickness ItemPadding { get { return _padding; } set { _padding = value; GetToggleButtons().ForEach(SetPadding); } }
        /// <summary>
        /// Replaces all items with one toggle per semicolon-separated part. "A;B;C" gives three
        /// buttons, "A;;B" gives three with an empty middle one, and null or empty only clears.
        /// Does nothing in the designer.
        /// </summary>
        public string ItemsText { set { if (WpfUtil.IsDesignMode()) return; ClearItems(); if (string.IsNullOrEmpty(value)) return; foreach (string s in value.Split(';')) AddToggle(s, null, null, null, null); } }

        public event EventHandler SelectionChanged;

        private void SetMargins(ToggleButton e){e.Margin = _margin;}

        private void SetPadding(ToggleButton e){e.Padding = _padding;}

        /// <summary>
        /// Focuses the selected button, or the first button when nothing is selected; with no
        /// buttons it does nothing.
        /// </summary>
        public void FocusSelected() { if (GetSelectedIndex() > -1) GetToggleButtons()[GetSelectedIndex()].Focus(); else if (GetToggleButtons().Any()) GetToggleButtons()[0].Focus(); }

        public int GetSelectedIndex() { return _checkedIndex; }

        /// <summary>
        /// Returns early for the current index or an empty row. Otherwise value must index an
        /// existing button, because the list indexer throws for anything else, including -1. The
        /// other buttons are unchecked and the chosen one is checked with ItemChecked detached, so
        /// these changes do not re-enter this method. SelectionChanged is raised on every accepted
        /// change, from code or from a click.
        /// </summary>
        public void SetSelectedIndex(int value) { if (_checkedIndex == value || !GetToggleButtons().Any()) return; ToggleButton button = GetToggleButtons()[value]; if (button != null) { GetToggleButtons().Except(new[] { button }).ToList().ForEach(e => { e.Checked -= ItemChecked; e.IsChecked = false; e.Checked += ItemChecked; }); button.Checked -= ItemChecked; button.IsChecked = true;button.Checked += ItemChecked; } _checkedIndex = value;  OnViewIndexChanged(EventArgs.Empty); }

        /// <summary>
        /// Returns the selected button's Tag, or null when nothing is selected.
        /// </summary>
        public object GetSelectedTag() { if (GetSelectedIndex() != -1) return GetToggleButtons()[GetSelectedIndex()].Tag; return null; }

        /// <summary>
        /// Tags are matched with Equals. SingleOrDefault throws when more than one button has an
        /// equal tag, and no match changes nothing. Checking an unchecked match goes through
        /// ItemChecked, so _checkedIndex and SelectionChanged follow.
        /// </summary>
        public void SelectByTag(object tag) { var tag1 = tag;ToggleButton button = GetToggleButtons().SingleOrDefault(e => e.Tag != null && e.Tag.Equals(tag1)); if (button != null) { GetToggleButtons().Except(new[] { button }).ToList().ForEach(e => e.IsChecked = false); button.IsChecked = true; } }

        protected void OnViewIndexChanged(EventArgs e) { SelectionChanged?.Invoke(this, e); }

    }
}
