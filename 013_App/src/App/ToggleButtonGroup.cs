#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

#endregion

namespace App
{

    /// <summary>
    /// Represents a group of mutually exclusive toggle buttons.
    /// </summary>
    /// <seealso cref="ToggleButton"/>
    /// <seealso cref="System.Windows.Controls.Orientation"/>
    internal sealed class ToggleButtonGroup : UserControl
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ToggleButtonGroup class.
        /// </summary>
        public ToggleButtonGroup()
        {
            // set the default values.
            this.Background = Brushes.Transparent;

            // The group's visual tree is border, then wrap panel, then buttons. A button's
            // position in the panel is its selection index.
            this.Content = border;
            border.Child = panel;
        }

        #endregion Constructors

        #region Members

        private readonly Border border = new Border
        {
            CornerRadius = new CornerRadius(3),
        };

        private readonly WrapPanel panel = new WrapPanel
        {
            Orientation = Orientation.Horizontal
        };

        /// <summary>
        /// -1 means no button is selected. ClearItems resets it to -1.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// Both keys are resolved with FindResource each time a button is added, so the resources
        /// must be reachable from this control by then.
        /// </summary>
        private string templateString = "TemplateToggleButtonGroup";

        private string styleString = "StyleToggleButtonGroup";

        private double? buttonFontSize;

        private Brush buttonBackground;
        private FontWeight buttonFontWeight = FontWeights.Normal;

        private Thickness buttonMargin = new Thickness(2);

        private Thickness buttonPadding = new Thickness(5);
        
        #endregion Members

        #region Methods

        /// <summary>
        /// Adds the buttons.
        /// </summary>
        /// <param name="buttons">The buttons.</param>
        public void AddItems(string[] buttons)
        {
            foreach (var button in buttons)
            {
                // Plain text buttons with a null tag. The name is both the label and the tooltip.
                AddToggleButton(button, null, null, null, null);
            }
        }

        /// <summary>
        /// Adds a new button to the group.
        /// </summary>
        /// <param name="name">The toggle button's name.</param>
        public void AddToggleButton(string name, object content, double? width, double? height, object tag)
        {
            // Without explicit content the button shows its name as text.
            if (content == null)
            {
                content = new TextBlock
                {
                    Text = name
                };
            }

            //create a new button
            var button = new ToggleButton
            {
                Content = content,
                ToolTip = name,
                Padding = this.buttonPadding,
                Margin = this.buttonMargin,
                FontWeight = this.buttonFontWeight,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Template = ((ControlTemplate)this.FindResource(templateString)),
                // to search for button clicked
                Tag = tag,
                // overridde the ToggleButton to set a flat selection
                FocusVisualStyle = (Style) this.FindResource(styleString),
            };

            // the background is set here to draw it, even if it is
            // nonexistent, over the background of the group.
            if (this.buttonBackground != null)
            {
                button.Background = this.buttonBackground;
            }

            // set the font size if one is defined.
            if (this.buttonFontSize != null)
            {
                button.FontSize = (double)this.buttonFontSize;
            }
            if (width != null)
            {
                button.Width = (double)width;
            }
            if (height != null)
            {
                button.Height = (double)height;
            }
            // attach event methods.
            button.Checked += this.ButtonChecked;
            // Click forces the button to stay checked, so clicking the selected button again does
            // not uncheck it. No second Checked event is raised because it is already checked.
            button.Click += this.ButtonClick;

            // The new button's index is the number of buttons added before it.
            this.panel.Children.Add(button);
        }
        /// <summary>
        /// The image size is taken from the first non-null image in this order: additional, normal,
        /// extra additional. When all three are null the image size is left unset.
        /// </summary>
        public void AddImageButton(string name, ImageSource source, ImageSource additionalSource, ImageSource additionalSource2, double? width, double? height, bool additionalSourceIsToolTip, Orientation orientation, object sender)
        {
            ImageToggleButton button = new ImageToggleButton();
            button.SetNormalImageSource(source);
            button.SetAdditionalImageSource(additionalSource);
            button.SetExtraAdditionalImageSource(additionalSource2);

            button.Padding = this.buttonPadding;
            button.Margin = this.buttonMargin;
            button.FontWeight = this.buttonFontWeight;
            button.VerticalAlignment = VerticalAlignment.Center;
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.SetOrientation(orientation);

            button.Template = ((ControlTemplate)this.FindResource(templateString));
            button.Tag = sender;

            //  To overridde the ToggleButton to set a flat selection
            button.FocusVisualStyle = (Style)this.FindResource(styleString);

            // The background is set here to draw it, even if it is
            // nonexistent, over the background of the group.
            if (this.buttonBackground != null)
            {
                button.Background = this.buttonBackground;
            }
            if (additionalSource != null)
            {
                button.SetImageWidth(additionalSource.Width);
                button.SetImageHeight(additionalSource.Height);
            }
            else if (source != null)
            {
                button.SetImageWidth(source.Width);
                button.SetImageHeight(source.Height);
            }
            else if (additionalSource2 != null)
            {
                button.SetImageWidth(additionalSource2.Width);
                button.SetImageHeight(additionalSource2.Height);
            }

            // The font size is set if it is defined.
            if (this.buttonFontSize != null)
            {
                button.SetTextFontSize((double)this.buttonFontSize);
            }

            // The button's size is set if a set is defined.
            if (width != null)
            {
                button.Width = (double)width;
            }

            if (height != null)
            {
                button.Height = (double)height;
            }

            // Either the name goes to the button's own text tooltip, or it is handed to the image
            // button's custom tooltip.
            if (additionalSourceIsToolTip)
            {
                button.SetToolTip(name);
            }
            else
            {
                button.ToolTip = name;
            }
            button.Checked += this.ButtonChecked;
            button.Click += this.ButtonClick;

            this.panel.Children.Add(button);
        }
        public void AddImageItem(string name, ImageSource source, double? width, double? height, bool additionalSourceIsToolTip, Orientation orientation, object sender)
        {
            // The same image is used as both the normal and the additional image, so it also
            // determines the image size.
            AddImageButton(name, source, source, null, width, height, additionalSourceIsToolTip, orientation, sender);
        }
        /// <summary>
        /// Clears the buttons in this group.
        /// </summary>
        public void ClearItems()
        {
            // release the events
            GetButtons().ForEach(ReleaseEvents);
            // Handlers are detached before the buttons are removed, and the selection is reset, so
            // a stale index cannot refer to a removed button.
            this.panel.Children.Clear();
            this.selectedIndex = -1;
        }

        /// <summary>
        /// Returns the number of buttons in this group.
        /// </summary>
        /// <returns>The number of buttons in this group.</returns>
        public int GetItemCount()
        {
            return this.panel.Children.Count;
        }

        /// <summary>
        /// Reset all the buttons IsChecked values to false.
        /// </summary>
        public void UncheckAll()
        {
            GetButtons().ForEach(tb => tb.IsChecked = false);
            this.selectedIndex = -1;
        }

        /// <summary>
        /// Gets the list of buttons in this group.
        /// </summary>
        /// <returns>The list buttons in this group.</returns>
        public List<ToggleButton> GetButtons()
        {
            // Builds a new list on each call and skips any panel child that is not a ToggleButton.
            return this.panel.Children.OfType<ToggleButton>().ToList();
        }

        /// <summary>
        /// Returns the Orientation of the panel
        /// holding the toggle buttons.
        /// </summary>
        /// <returns>The panel's orientation.</returns>
        public Orientation GetOrientation()
        {
            return this.panel.Orientation;
        }

        /// <summary>
        /// Sets the Orientation of the panel holding the buttons.
        /// </summary>
        /// <param name="value">The new orientation.</param>
        /// <remarks>The default orientation is Horizontal.</remarks>
        public void SetOrientation(Orientation value)
        {
            this.panel.Orientation = value;
        }

        /// <summary>
        /// Focuses the selected button, or the first one when none is selected.
        /// </summary>
        public void FocusSelected()
        {
            // When nothing is selected, the first button gets focus. An empty group does nothing.
            if (GetSelectedIndex() > -1)
            {
                this.GetButtons()[GetSelectedIndex()].Focus();
            }
            else
            {
                if (CollectionHelper.IsNotNullOrEmptyList(GetButtons()))
                {
                    this.GetButtons()[0].Focus();
                }
            }

        }

        /// <summary>
        /// Gets the selected index.
        /// </summary>
        /// <returns>The selected index.</returns>
        public int GetSelectedIndex()
        {
            return this.selectedIndex;
        }

        /// <summary>
        /// Sets the index of the selected.
        /// </summary>
        /// <param name="value">The new selected index.</param>
        public void SelectIndex(int value)
        {
            // short circuit if the index is unchanged or there are no buttons.
            if (this.selectedIndex == value || !CollectionHelper.IsNotNullOrEmptyList(GetButtons()))
            {
                return;
            }

            // Get the newly selected button
            ToggleButton button = GetButtons()[value];

            if (null != button)
            {
                // uncheck the other buttons
                this.GetButtons().Except(new[] { button }).ToList().ForEach(UncheckButton);

                // remove the event since we are re-checking the selected button.
                button.Checked -= this.ButtonChecked;
                button.IsChecked = true;
                // add the event back in.
                button.Checked += this.ButtonChecked;
            }

            // update the new selectedindex
            this.selectedIndex = value;

            // kick off the events.
            this.RaiseSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the selected Tag.
        /// </summary>
        /// <returns>The selected tag.</returns>
        public object GetSelectedTag()
        {
            // Returns null when no button is selected.
            return this.GetSelectedIndex() != -1 ?  this.GetButtons()[this.GetSelectedIndex()].Tag : null;
        }

        /// <summary>
        /// Matches tags with Equals, and SingleOrDefault throws if two buttons share an equal tag.
        /// Checking the match raises Checked, which goes through ButtonChecked and SelectIndex, so
        /// selectedIndex and SelectionChanged follow. An unknown tag changes nothing.
        /// </summary>
        public void SelectByTag(object tag)
        {
            ToggleButton selectedButton = this.GetButtons().SingleOrDefault(button => object.Equals(button.Tag, tag));
            
            if (null != selectedButton)
            {
                // uncheck the other buttons
                this.GetButtons().Except(new[] { selectedButton }).ToList().ForEach(tb => tb.IsChecked = false);
                
                selectedButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Determines whether this instance contains the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>
        ///   <c>true</c> if this instance contains the specified tag; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsTag(object tag)
        {
            // Uses object.Equals, so equal but distinct tags count as found here even though
            // SelectByTag and SetItemForeground would not match them.
            return GetButtons().Any(b => object.Equals(b.Tag, tag));
        }

        #endregion

        #region Appearance

        /// <summary>
        /// Shows or hides the border around the group.
        /// </summary>
        public bool ShowBorder
        {
            set
            {
                // Showing the border gives a 1-pixel border with 1-pixel padding. Hiding it
                // removes both.
                this.border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
                this.border.Padding = value ? new Thickness(1) : new Thickness(0);
            }
        }

        public Brush GroupBorderBrush
        {
            set
            {
                this.border.BorderBrush = value;
            }
        }
        /// <summary>
        /// Sets the border back ground.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetBorderBackground(Brush value)
        {
            this.border.Background = value;
        }

        /// <summary>
        /// Gets the background.
        /// </summary>
        /// <returns>Returns a Brush.</returns>
        public Brush GetButtonBackground()
        {
            return this.buttonBackground;
        }

        /// <summary>
        /// Sets the background.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetButtonBackground(Brush value)
        {
            // Applied to existing buttons even when the value is null. Buttons added later get the
            // background only when it is non-null.
            this.buttonBackground = value;

            this.GetButtons().ForEach(ApplyBackground);
        }

        public string ButtonTemplateKey
        {
            get
            {
                return this.templateString;
            }
            set
            {
                // The new template is looked up once and applied to all existing buttons. Buttons
                // added later look it up again.
                this.templateString = value;
                // Refresh, search template
                ControlTemplate template = (ControlTemplate)this.FindResource(templateString);
                GetButtons().ForEach(tb => tb.Template = template);
            }
        }

        /// <summary>
        /// Gets the buttons style.
        /// </summary>
        /// <returns>Returns a Style.</returns>
        public string GetFocusStyleKey()
        {
            return this.styleString;
        }

        /// <summary>
        /// Sets the buttons style.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetFocusStyleKey(string value)
        {
            // Applied to existing buttons and used for buttons added later.
            styleString = value;
            Style st = (Style)this.FindResource(styleString);

            this.GetButtons().ForEach(tb => tb.FocusVisualStyle = st);
        }

        /// <summary>
        /// Gets the size of the button font.
        /// </summary>
        /// <returns>Returns a double.</returns>
        public double? GetFontSize()
        {
            return this.buttonFontSize;
        }

        /// <summary>
        /// Sets the size of the button font.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetFontSize(double? value)
        {
            // A null value keeps the current font size on existing buttons, and new buttons keep
            // their default size.
            this.buttonFontSize = value;
            //Update current ToggleButtons, if any
            if (null != this.buttonFontSize)
            {
                this.GetButtons().ForEach(ApplyFontSize);
            }
        }

        /// <summary>
        /// Gets the buttons font weight.
        /// </summary>
        /// <returns>Returns a FontWeight.</returns>
        public FontWeight GetFontWeight()
        {
            return this.buttonFontWeight;
        }

        /// <summary>
        /// Sets the buttons font weight.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetFontWeight(FontWeight value)
        {
            buttonFontWeight = value;
            GetButtons().ForEach(ApplyFontWeight);
        }

        /// <summary>
        /// Gets the button margin.
        /// </summary>
        /// <returns>Returns a Thickness.</returns>
        public Thickness GetButtonMargin()
        {
            return this.buttonMargin;
        }

        /// <summary>
        /// Sets the button margin.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetButtonMargin(Thickness value)
        {
            this.buttonMargin = value;
            this.GetButtons().ForEach(ApplyMargin);
        }

        /// <summary>
        /// Gets the button padding.
        /// </summary>
        /// <returns>Returns a Thickness.</returns>
        public Thickness GetButtonPadding()
        {
            return this.buttonPadding;
        }

        /// <summary>
        /// Sets the button padding.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetButtonPadding(Thickness value)
        {
            this.buttonPadding = value;
            this.GetButtons().ForEach(ApplyPadding);
        }

        #endregion

        #region Control Text from outside, simple version

        /// <summary>
        /// Raises the <see cref="SelectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void RaiseSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        #endregion
        /// <summary>
        /// Use this to set button names sepparated by ';'. You cannot add images this way.
        /// </summary>
        public string ItemsText
        {
            set
            {
                // Nothing is built in the designer.
                if (WpfUtil.IsDesignMode())
                {
                    return;
                }
                ClearItems();
                if (!string.IsNullOrEmpty(value))
                {
                    // Every segment becomes a button, including empty ones. For example, "A;;B"
                    // gives three buttons, the middle one with no text.
                    foreach (var buttonName in value.Split(';'))
                    {
                        AddToggleButton(buttonName, null, null, null, null);
                    }
                }
            }
        }


        public void SetItemText(int index, string text)
        {
            // Replaces the content with a plain string, so any image or TextBlock content is lost.
            GetButtons()[index].Content = text;
        }

        public void SetItemEnabled(int index, bool enabled)
        {
            // Throws when the index is outside the current buttons.
            var button = GetButtons()[index];
            WpfUtil.EnableControls(enabled, button);
        }

        /// <summary>
        /// Sets the foreground of the button with the given tag.
        /// </summary>
        public void SetItemForeground(object tag, Brush brush)
        {
            if (tag == null)
            {
                return;
            }
            // Matches by reference. A null tag never matches because of the check above.
            var toggleButtonFound = GetButtons().SingleOrDefault(b => b.Tag == tag);
            if (toggleButtonFound != null)
            {
                toggleButtonFound.Foreground = brush;
            }
        }

        /// <summary>
        /// Occurs when the selected index changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        #region Event Handlers

        /// <summary>
        /// Handles the Checked event of the ButtonElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonChecked(object sender, RoutedEventArgs e)
        {
            // The index is the sender's current position among the buttons.
            int index = this.GetButtons().IndexOf((ToggleButton)sender);
            this.SelectIndex(index);
        }

        /// <summary>
        /// Handles the Click event of the ButtonElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)sender).IsChecked = true;
        }

        #endregion Event Handlers

        #region Helpers

        private void ReleaseEvents(ToggleButton button)
        {
            button.Checked -= this.ButtonChecked;
            button.Click -= this.ButtonClick;
        }

        private void UncheckButton(ToggleButton button)
        {
            // Detached so that unchecking done from SelectIndex does not reach ButtonChecked.
            button.Checked -= this.ButtonChecked;
            button.IsChecked = false;
            button.Checked += this.ButtonChecked;
        }

        private void ApplyBackground(ToggleButton button)
        {
            button.Background = this.buttonBackground;
        }

        private void ApplyFontSize(ToggleButton button)
        {
            button.FontSize = this.buttonFontSize.Value;
        }

        private void ApplyFontWeight(ToggleButton button)
        {
            button.FontWeight = this.buttonFontWeight;
        }

        private void ApplyMargin(ToggleButton button)
        {
            button.Margin = this.buttonMargin;
        }

        private void ApplyPadding(ToggleButton button)
        {
            button.Padding = this.buttonPadding;
        }

        #endregion Helpers
    }
}
