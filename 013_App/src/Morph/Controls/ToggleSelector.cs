/*
 * Presents a row of toggle buttons inside a rounded border that act as a single-choice group, and
 * reports the chosen position through SelectedIndex and SelectedIndexChanged. Buttons are added
 * one at a time by text or by images, or all at once through the semicolon-separated Options
 * string. Every button takes the stored margin, padding, weight, size, background, template and
 * focus style. A button's Checked event passes its position to the SelectedIndex setter. The
 * setter unchecks the other buttons and then raises the change event, while the Click handler
 * keeps a clicked button checked. Style properties update the existing buttons and are kept for
 * buttons added later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    class ToggleSelector : UserControl
    {
        /// <summary>
        /// Null means new buttons keep the template's own font size and background.
        /// </summary>
        double? _buttonFontSize = null;
        Brush _buttonBackground = null;

        Border _border = new System.Windows.Controls.Border() { CornerRadius = new CornerRadius(3) };
        WrapPanel _panel = new WrapPanel() { Orientation = Orientation.Horizontal };
        /// <summary>
        /// Position of the checked button in ToggleButtons, or -1 when none is selected.
        /// </summary>
        int _selectedIndex = -1;

        /// <summary>
        /// Resource keys looked up with FindResource for every new button; a key that resolves
        /// nowhere makes adding a button throw.
        /// </summary>
        string _buttonTemplateName = "MorphButton";
        string _buttonFocusStyleName = "MorphFocusVisual";

        FontWeight _buttonFontWeight = System.Windows.FontWeights.Normal;
        Thickness _buttonMargin = new Thickness(2);
        Thickness _buttonPadding = new Thickness(5);

        public ToggleSelector()
        {
            // A transparent background lets the whole control area receive mouse hits, which a
            // null background would not.
            Background = System.Windows.Media.Brushes.Transparent;
            Content = _border;
            _border.Child = _panel;
        }

        public void AddToggleButtons(params string[] texts)
        {
             // Buttons are appended in argument order, so on an empty selector texts[0] becomes
             // index 0.
             foreach (var text in texts)
            {
                AddToggleButton(text);
            }
        }

        public void AddToggleButton(string text, object content = null, double? w = null, double? h = null, object tag = null)
        {
            // Without explicit content the text is shown as a TextBlock; in both cases the text
            // also becomes the tooltip.
            if (content == null)
            {
                content = new TextBlock() { Text = text };
            }


            var toggleButton = new System.Windows.Controls.Primitives.ToggleButton()
            {
                Content = content,
                ToolTip = text,
                Padding = _buttonPadding,
                Margin = _buttonMargin,
                FontWeight = _buttonFontWeight,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Template = (ControlTemplate)this.FindResource(_buttonTemplateName),
                Tag = tag,
                FocusVisualStyle = (System.Windows.Style) this.FindResource(_buttonFocusStyleName)
            };

            // Background and font size are set only when configured, so a null value leaves the
            // template's defaults in place.
            if(_buttonBackground != null)
                toggleButton.Background = _buttonBackground;

            if(_buttonFontSize.HasValue)
                toggleButton.FontSize = _buttonFontSize.Value;

            if (w.HasValue)
                toggleButton.Width = w.Value;

            if (h.HasValue)
                toggleButton.Height = h.Value;

           
            // Checked reports the new selection; Click re-checks the button after its toggle so
            // that clicking the selected button does not clear it.
            toggleButton.Checked += toggleButton_Checked;
            toggleButton.Click += toggleButton_Click;

            // Appending to the panel makes the button's position in ToggleButtons its selection
            // index.
            _panel.Children.Add(toggleButton);
        }
        
        public void AddImageTextToggleButton(string text, ImageSource uncheckedImage, ImageSource checkedImage, ImageSource hoveredImage, 
            double? w = null, double? h = null, 
            bool showText = false, Orientation orientation = Orientation.Horizontal, object tag = null)
        {
            var toggleButton = new ImageTextToggleButton()
            {
                UncheckedImage = uncheckedImage,
                CheckedImage = checkedImage,
                HoveredImage = hoveredImage,
                Padding = _buttonPadding,
                Margin = _buttonMargin,
                FontWeight = _buttonFontWeight,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Orientation = orientation,
                Template = (ControlTemplate)this.FindResource(_buttonTemplateName),
                Tag = tag,
                FocusVisualStyle = (System.Windows.Style)this.FindResource(_buttonFocusStyleName)
            };

            // The image box is sized from the first non-null image in the order checked,
            // unchecked, hovered; when all three are null the size is left unset.
            if(checkedImage != null)
            {
                toggleButton.ImageWidth = checkedImage.Width;
                toggleButton.ImageHeight = checkedImage.Height;
            }
            else if (uncheckedImage != null)
            {
                toggleButton.ImageWidth = uncheckedImage.Width;
                toggleButton.ImageHeight = uncheckedImage.Height;
            }
            else if (hoveredImage != null)
            {
                toggleButton.ImageWidth = hoveredImage.Width;
                toggleButton.ImageHeight = hoveredImage.Height;
            }

            if (_buttonBackground != null)
                toggleButton.Background = _buttonBackground;

            if (_buttonFontSize.HasValue)
                toggleButton.FontSize = _buttonFontSize.Value;

            if (w.HasValue)
                toggleButton.Width = w.Value;

            if (h.HasValue)
                toggleButton.Height = h.Value;


            // With showText the text is shown with the image, otherwise only as a tooltip.
            if (showText)
                toggleButton.Text = text;
            else
                toggleButton.ToolTip = text;

            toggleButton.Checked += toggleButton_Checked;
            toggleButton.Click += toggleButton_Click;

            _panel.Children.Add(toggleButton);
        }

        public void AddImageTextToggleButton(string text, ImageSource image,  
            double? w = null, double? h = null,
            bool showText = false, Orientation orientation = Orientation.Horizontal, object tag  = null)
        {
            // Uses one image for both the checked and unchecked states and no hover image, so the
            // size comes from that image.
            AddImageTextToggleButton(text, image, image, null, w, h, showText, orientation, tag);
        }

        /// <summary>
        /// Detaches the handlers before removing the buttons. SelectedIndex is reset to -1.
        /// </summary>
        public void Clear()
        {
            // Reset before clearing: the SelectedIndex setter ignores changes when there are no
            // buttons, so after the clear -1 would no longer be stored or announced.
            SelectedIndex = -1;
            ToggleButtons.ForEach(btn =>
            {
                btn.Checked -= toggleButton_Checked;
                btn.Click -= toggleButton_Click;
            });

            _panel.Children.Clear();
        }

        public int ButtonCount => _panel.Children.Count;

        /// <summary>
        /// Setting IsChecked to false raises no selection event, so SelectedIndex is reset to -1
        /// explicitly.
        /// </summary>
        public void UnselectAll()
        {
            ToggleButtons.ForEach(btn =>
            {
                btn.IsChecked = false;
            }); 
            SelectedIndex = -1;
        }

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The position is found by reference; assigning it does nothing when it equals the
            // current index, as when Click re-checks the selected button.
            var selIdx = ToggleButtons.IndexOf((ToggleButton)sender);
            SelectedIndex = selIdx;
        }

        private void toggleButton_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            // WPF toggles the state before raising Click, so a click on the checked button first
            // unchecks it; forcing true re-checks it and raises Checked again with the unchanged
            // index.
            toggleButton.IsChecked = true;
        }
        /// <summary>
        /// Built anew on each access from the panel children, in panel order; editing the returned
        /// list does not change the panel.
        /// </summary>
        public List<ToggleButton> ToggleButtons => _panel.Children.OfType<ToggleButton>().ToList();

        public Orientation Orientation
        {
            get { return _panel.Orientation; }
            set { _panel.Orientation = value; }
        }

        /// <summary>
        /// Focuses the selected button, or the first button when none is selected; with no buttons
        /// it does nothing.
        /// </summary>
        public void Focus()
        {
            if(SelectedIndex > -1)
                ToggleButtons[SelectedIndex].Focus();
            else if(ToggleButtons.Any())
                ToggleButtons[0].Focus();
        }

        public event EventHandler SelectedIndexChanged;

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, e);
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // A repeated value is ignored, and with no buttons nothing changes at all, not
                // even the stored index.
                if(_selectedIndex != value && ToggleButtons.Any()){
                    // An index with no button, such as -1, changes no check state but is still
                    // stored and announced, which is why UnselectAll unchecks the buttons itself.
                    var toggleButton = value >= 0 && value < ToggleButtons.Count ? ToggleButtons[value] : null;
                    if (toggleButton != null)
                    {
                        ToggleButtons
                            .Except(new[] { toggleButton }).ToList()
                            .ForEach(btn =>
                            {
                                btn.Checked -= toggleButton_Checked;
                                btn.IsChecked = false;
                                btn.Checked += toggleButton_Checked;
                            });

                        // The handler is detached around the check because toggleButton_Checked
                        // would otherwise run this setter again while the field still holds the
                        // old index.
                        toggleButton.Checked -= toggleButton_Checked;
                        toggleButton.IsChecked = true;
                        toggleButton.Checked += toggleButton_Checked;
                    }
                    
                    _selectedIndex = value;

                    // Raised after the field update, so handlers that read SelectedIndex see the
                    // new value.
                    OnSelectedIndexChanged(EventArgs.Empty);
                }
            }
        }

        public object SelectedTag
        {
            get
            {
                // -1 gives null; any other index gives the tag of the button at that position.
                if (SelectedIndex != -1)
                    return ToggleButtons[SelectedIndex].Tag;
                return null;
            }
            set
            {
                // Tags are compared with object.Equals, so null matches a button with a null tag;
                // SingleOrDefault throws if more than one button matches. No match leaves the
                // selection unchanged.
                var toggleButton = ToggleButtons.SingleOrDefault(obj => Equals(obj.Tag, value));
                if (toggleButton != null)
                {
                    ToggleButtons
                        .Except(new[] { toggleButton }).ToList()
                        .ForEach(rb =>
                        {
                            rb.IsChecked = false;
                        });

                    // Checked stays attached here, so checking the button runs
                    // toggleButton_Checked, which sets SelectedIndex and raises
                    // SelectedIndexChanged; a button that is already checked raises no Checked
                    // event.
                    toggleButton.IsChecked = true;
                }
            }
        }

        public bool IsBorderVisible
        {
            set
            {
                // Visible means a border and padding of 1 each; hidden sets both to 0.
                _border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
                _border.Padding = value ? new Thickness(1) : new Thickness(0);
            }
        }
        public Brush CustomBorderBrush
        {
            set
            {
                _border.BorderBrush = value;
            }
        }

        public Brush BorderBackground
        {
            set
            {
                _border.Background = value;
            }
        }

        public Brush ButtonBackground
        {
            get { return _buttonBackground; }
            set
            {
                // Stored for later buttons and applied to the existing ones; existing buttons also
                // take a null value, while new buttons keep the template default.
                _buttonBackground = value;

                ToggleButtons.ForEach(btn =>
                {
                    btn.Background = _buttonBackground;
                });
            }
        }

        public string ButtonTemplateName
        {
            get { return _buttonTemplateName; }
            set
            {
                _buttonTemplateName = value;

                // Resolved once and shared by all existing buttons; an unknown key throws after
                // the name is stored but before any button changes.
                var template = (ControlTemplate)this.FindResource(_buttonTemplateName);

                ToggleButtons.ForEach(btn =>
                {
                    btn.Template = template;
                });
            }
        }

        public string ButtonFocusStyleName
        {
            get { return _buttonFocusStyleName; }
            set
            {
                _buttonFocusStyleName = value;

                // Same pattern as the template: the style is resolved once and shared, and an
                // unknown key throws after the name is stored.
                var style = (Style)this.FindResource(_buttonFocusStyleName);

                ToggleButtons.ForEach(btn =>
                {
                    btn.FocusVisualStyle = style;
                });
            }
        }

        public double? ButtonFontSize
        {
            get { return _buttonFontSize; }
            set
            {
                _buttonFontSize = value;

                // A null size is stored so that later buttons keep the template size, while
                // existing buttons keep the size they already have.
                if (_buttonFontSize.HasValue)
                {
                    ToggleButtons.ForEach(btn =>
                    {
                        btn.FontSize = _buttonFontSize.Value;
                    });
                }
            }
        }

        public FontWeight ButtonFontWeight
        {
            get { return _buttonFontWeight; }
            set
            {
                // Weight, margin and padding all follow this pattern: they are copied onto every
                // existing button and used for later ones.
                _buttonFontWeight = value;

                ToggleButtons.ForEach(btn =>
                {
                    btn.FontWeight = _buttonFontWeight;
                });
            }
        }

        public Thickness ButtonMargin
        {
            get { return _buttonMargin; }
            set
            {
                _buttonMargin = value;

                ToggleButtons.ForEach(btn =>
                {
                    btn.Margin = _buttonMargin;
                });
            }
        }

        public Thickness ButtonPadding
        {
            get { return _buttonPadding; }
            set
            {
                _buttonPadding = value;

                ToggleButtons.ForEach(btn =>
                {
                    btn.Padding = _buttonPadding;
                });
            }
        }

        public string Options
        {
            set
            {
                // In the designer the setter returns early, so no buttons appear at design time.
                if (WpfUtil.IsDesignMode())
                    return;

                // Removes the children without detaching handlers, after resetting
                // SelectedIndex.
                SelectedIndex = -1;
                // SelectedIndex had to be reset above while the buttons were still present, since
                // the setter ignores changes on an empty panel.
                _panel.Children.Clear();

                if (!string.IsNullOrEmpty(value))
                {
                    // Each piece between semicolons becomes one button in order, empty pieces
                    // included: "a;;b" gives three buttons, the middle one with empty text. No
                    // button is selected afterwards.
                    var options = value.Split(';');
                    foreach (var option in options)
                    {
                        AddToggleButton(option);
                    }
                }
            }
        }

    }
}
