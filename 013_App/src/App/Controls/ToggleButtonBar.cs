/*
 * Shows a row of toggle buttons in a bordered wrap panel and keeps at most one of them checked,
 * like a radio group. Buttons are added as text, custom content or images, and each takes the
 * bar's current padding, margin, font, background, template and focus style, which the setters
 * also push onto existing buttons. Clicks and checks go through OnChecked and SelectIndex, which
 * uncheck the others, store the selected index and raise SelectionChanged. Indexes count only the
 * panel's ToggleButton children, in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace App.Controls
{
    internal sealed class ToggleButtonBar : UserControl
    {
        private readonly Border border = new Border
        {
            CornerRadius = new CornerRadius(3)
        };

        private readonly WrapPanel wrapPanel = new WrapPanel
        {
            Orientation = Orientation.Horizontal
        };

        public event EventHandler? SelectionChanged;

        private double? buttonFontSize;

        private Brush? buttonBackground;

        /// <summary>
        /// Index of the selected button within GetItems(), or -1 when none is selected; cleared by
        /// ClearItems, UncheckAll and ItemsText.
        /// </summary>
        private int CheckedIndex = -1;

        /// <summary>
        /// Resource keys looked up with FindResource whenever a button is created or the key is
        /// changed, so a missing key throws ResourceNotFoundException.
        /// </summary>
        private string buttonTemplate = "UserTemplate";

        private string focusVisualStyle = "StandardToggleButtonFocusVisualStyle";

        private FontWeight buttonFontWeight = FontWeights.Normal;

        private Thickness buttonMargin = new(2);

        private Thickness buttonPadding = new(5);

        public ToggleButtonBar()
        {
            // A transparent rather than null background lets the whole control area take mouse
            // hits.
            Background = Brushes.Transparent;
            Content = border;
            border.Child = wrapPanel;
        }

        #region methods

        public void AddItems(string[] texts)
        {
            foreach (string text in texts)
            {
                AddItem(text, null, null, null, null);
            }
        }

        /// <summary>
        /// When content is null a TextBlock with the text is used; the text is always the tooltip,
        /// and null size arguments keep the template's own size.
        /// </summary>
        public void AddItem(string text, object? content, double? w, double? h, object? tag)
        {
            if (content == null)
            {
                content = new TextBlock
                {
                    Text = text
                };
            }

            ToggleButton toggle = new()
            {
                Content = content,
                ToolTip = text,
                Padding = buttonPadding,
                Margin = buttonMargin,
                FontWeight = buttonFontWeight,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Template = (ControlTemplate)FindResource(buttonTemplate),
                Tag = tag,
                FocusVisualStyle = (Style)FindResource(focusVisualStyle),
            };

            if (buttonBackground != null)
                toggle.Background = buttonBackground;

            if (buttonFontSize != null)
                toggle.FontSize = buttonFontSize.Value;

            if (w != null)
                toggle.Width = w.Value;

            if (h != null)
                toggle.Height = h.Value;

            // Checked drives selection, and Click re-checks a button the user just toggled off, so
            // clicking the selected button leaves it selected.
            toggle.Checked += OnChecked;
            toggle.Click += OnClick;

            wrapPanel.Children.Add(toggle);
        }

        public void AddImageItem(string text, ImageSource normalImage, ImageSource checkedImage, ImageSource focusImage, double? width, double? height, double? imageWidth, double? imageHeight, bool showText, Orientation orientation, object? tag)
        {
            global::Views.ImageToggleButton2 toggle = new ();

            toggle.UncheckedImage = normalImage;

            toggle.SetCheckedImage(checkedImage);
            toggle.SetHoverImage(focusImage);

            toggle.Padding = buttonPadding;
            toggle.Margin = buttonMargin;
            toggle.FontWeight = buttonFontWeight;
            toggle.VerticalAlignment = VerticalAlignment.Center;
            toggle.HorizontalAlignment = HorizontalAlignment.Stretch;

            toggle.LayoutOrientation = orientation;

            toggle.Template = (ControlTemplate)FindResource(buttonTemplate);
            toggle.Tag = tag;
            toggle.FocusVisualStyle = (Style)FindResource(focusVisualStyle);

            toggle.SetLabelMargin(2);

            var s = toggle;

            // The icon size comes from the first non-null image in the order checked, normal,
            // hover, and an explicit imageWidth or imageHeight then overrides each axis alone; for
            // example a null checked image, a 24x24 normal image and imageWidth 16 give a 16x24
            // icon.
            if (checkedImage != null)
            {
                s.IconWidth = checkedImage.Width;
                s.IconHeight = checkedImage.Height;
            }
            else if (normalImage != null)
            {
                s.IconWidth = normalImage.Width;
                s.IconHeight = normalImage.Height;
            }
            else if (focusImage != null)
            {
                s.IconWidth = focusImage.Width;
                s.IconHeight = focusImage.Height;
            }

            if (buttonBackground != null)
                s.Background = buttonBackground;

            if (buttonFontSize != null)
                s.LabelFontSize = buttonFontSize.Value;

            if (width != null)
                s.Width = width.Value;

            if (height != null)
                s.Height = height.Value;

            if (imageWidth != null)
                s.IconWidth = imageWidth.Value;
            if (imageHeight != null)
                s.IconHeight = imageHeight.Value;

            // With the label hidden the text moves to the tooltip so the button still has readable
            // text.
            if (showText)
            {
                s.Text = text;
            }
            else
            {
                toggle.ToolTip = text;
            }

            toggle.Checked += OnChecked;
            toggle.Click += OnClick;

            wrapPanel.Children.Add(toggle);
        }

        public void AddSizedImageItem(string text, ImageSource image, double? width, double? height, double? imageWidth, double? imageHeight, bool showText, Orientation orientation, object? tag)
        {
            // The same image serves as unchecked and checked image, with no hover image.
            AddImageItem(text, image, image, null, width, height, imageWidth, imageHeight, showText, orientation, tag);
        }

        public void ClearItems()
        {
            // Handlers are detached before the buttons are dropped so the removed buttons no
            // longer call back into this bar.
            GetItems().ForEach(Cleanup);
            wrapPanel.Children.Clear();
            CheckedIndex = -1;
        }

        public int GetItemCount() => wrapPanel.Children.Count;

        public void UncheckAll()
        {
            // Setting IsChecked to false raises Unchecked, not Checked, so OnChecked does not run
            // and no SelectionChanged is raised here.
            GetItems().ForEach(x => x.IsChecked = false);
            CheckedIndex = -1;
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            // Both button kinds attach this handler; the index is the button's position among
            // ToggleButton children, matching what SelectIndex expects.
            int index = GetItems().IndexOf((ToggleButton)sender);
            SelectIndex(index);
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)sender).IsChecked = true;
        }

        public List<ToggleButton> GetItems()
        {
            return wrapPanel.Children.OfType<ToggleButton>().ToList();
        }

        public Orientation GetOrientation()
        {
            return wrapPanel.Orientation;
        }

        public void SetOrientation(Orientation orientation)
        {
            wrapPanel.Orientation = orientation;
        }

        /// <summary>
        /// Focuses the selected button, or the first button when nothing is selected; does nothing
        /// on an empty bar.
        /// </summary>
        public void FocusSelected()
        {
            if (GetSelectedIndex() > -1)
            {
                GetItems()[GetSelectedIndex()].Focus();
            }
            else if (GetItems().Count > 0)
            {
                GetItems()[0].Focus();
            }
        }

        public int GetSelectedIndex()
        {
            return CheckedIndex;
        }

        /// <summary>
        /// index must lie within GetItems(), otherwise the list indexer throws
        /// ArgumentOutOfRangeException; re-selecting the current index returns early without
        /// raising the event.
        /// </summary>
        public void SelectIndex(int index)
        {
            if (CheckedIndex == index || GetItems().Count == 0)
                return;

            ToggleButton? toggleButton = GetItems()[index];

            if (toggleButton != null)
            {
                // Each other button is unchecked with its Checked handler detached for the moment.
                GetItems().Except(new[] { toggleButton }).ToList().ForEach(UncheckAll);

                // OnChecked is detached while checking the target because it would call
                // SelectIndex again before CheckedIndex is set and raise SelectionChanged twice.
                toggleButton.Checked -= OnChecked;
                toggleButton.IsChecked = true;
                toggleButton.Checked += OnChecked;
            }

            CheckedIndex = index;

            OnSelectionChanged(EventArgs.Empty);
        }

        public object? GetSelectedTag()
        {
            // Returns null when nothing is selected, and also when the selected button's Tag is
            // null.
            return GetSelectedIndex() != -1 ? GetItems()[GetSelectedIndex()].Tag : null;
        }

        public void SelectByTag(object tag)
        {
            // Tags are compared with Equals, so a separately boxed equal value matches.
            // SingleOrDefault throws InvalidOperationException if two buttons share an equal tag.
            ToggleButton? toggle = GetItems().SingleOrDefault(x => Equals(x.Tag, tag));
            if (toggle != null)
            {
                // CheckedIndex is not set here: checking the match raises Checked, which runs
                // OnChecked and SelectIndex to store the index and raise SelectionChanged; if it
                // was already checked nothing changes.
                GetItems().Except(new[] { toggle }).ToList().ForEach(x => x.IsChecked = false);

                toggle.IsChecked = true;
            }
        }

        /// <summary>
        /// Uses == on object, so a tag matches only the same reference, not a separately boxed
        /// equal value.
        /// </summary>
        public bool ContainsTag(object tag) => GetItems().Any(x => x.Tag == tag);
        #endregion

        #region properties

        public bool ShowBorder
        {
            set
            {
                // Both thickness and padding switch together between 1 and 0 device-independent
                // pixels.
                border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
                border.Padding = value ? new Thickness(1) : new Thickness(0);
            }
        }

        /// <summary>
        /// Hides UserControl.BorderBrush and sets the inner border's brush instead of the control's
        /// own.
        /// </summary>
        public new Brush BorderBrush
        {
            set => border.BorderBrush = value;
        }

        public void SetBorderBackground(Brush brush)
        {
            border.Background = brush;
        }

        public Brush? GetBackground()
        {
            return buttonBackground;
        }

        public void SetItemBackground(Brush brush)
        {
            buttonBackground = brush;
            // Existing buttons get the new brush, and buttons added later take it from the stored
            // field.
            GetItems().ForEach(Assigns);
        }

        public string TemplateKey
        {
            get => buttonTemplate;
            set
            {
                buttonTemplate = value;
                // The template is looked up once and shared by every existing button; FindResource
                // throws before the loop if the key is missing, after the field has already
                // changed.
                ControlTemplate template = (ControlTemplate)FindResource(buttonTemplate);
                GetItems().ForEach(x => x.Template = template);
            }
        }

        public string GetStyleKey()
        {
            return focusVisualStyle;
        }

        public void SetStyleKey(string name)
        {
            focusVisualStyle = name;
            Style style = (Style)FindResource(focusVisualStyle);
            GetItems().ForEach(x=> x.FocusVisualStyle = style);
        }

        public double? GetFontSize()
        {
            return buttonFontSize;
        }
         
        /// <summary>
        /// A null size is stored for new buttons but leaves existing buttons at their current font
        /// size.
        /// </summary>
        public void SetFontSize(double? size)
        {
            buttonFontSize = size;
            if (buttonFontSize != null)
                GetItems().ForEach(AssignFont);
        }

        public FontWeight GetFontWeight()
        {
            return buttonFontWeight;
        }

        public void SetFontWeight(FontWeight weight)
        {
            buttonFontWeight = weight;
            GetItems().ForEach(AssignFweight);
        }

        public Thickness GetItemMargin()
        {
            return buttonMargin;
        }

        public void SetItemMargin(Thickness thickness)
        {
            buttonMargin = thickness;
            GetItems().ForEach(AssignMargin);
        }

        public Thickness GetItemPadding()
        {
            return buttonPadding;
        }

        public void SetItemPadding(Thickness thickness)
        {
            buttonPadding = thickness;
            GetItems().ForEach(AssignPadding);
        }

        public string ItemsText
        {
            set
            {
                // In the designer the property is ignored so no buttons are created from resources
                // that may be missing there.
                if (WpfUtil.IsDesignMode())
                    return;

                // Replaces all buttons and clears the selection without raising SelectionChanged.
                wrapPanel.Children.Clear();
    
                CheckedIndex = -1;
                if (!string.IsNullOrEmpty(value))
                {
                    // Items are separated by semicolons, so "A;B;;C" makes four buttons, the third
                    // with empty text; a null or empty value leaves the bar empty.
                    var listNames = value.Split(';');
                    foreach (string name in listNames)
                    {
                        AddItem(name, null, null, null, null);
                    }  
                }
            }
        }

        public void SetItemText(int index, string text)
        {
            // Replaces the whole content with the string, so for image buttons this drops the
            // image layout; the tooltip is not changed.
            GetItems()[index].Content = text;
        }

        public void SetItemEnabled(int index, bool val)
        {
            var rb = GetItems()[index];
            WpfUtil.EnableControls(val, new UIElement[] { rb });
        }

        public void SetItemVisible(int index, bool val)
        {
            var rb = GetItems()[index];
            WpfUtil.SetVisibility(val, new UIElement[] { rb });
        }

        public void SetForegroundByTag(object tag, Brush brush)
        {
            if (tag == null)
                return;

            // Matches the tag by reference; SingleOrDefault throws InvalidOperationException if
            // two buttons hold the same tag object.
            ToggleButton? toggle = GetItems().SingleOrDefault(x => x.Tag == tag);

            if (toggle != null)
                toggle.Foreground = brush;
        }

        #endregion

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        void Cleanup(ToggleButton button)
        {
            button.Checked -= OnChecked;
            button.Click -= OnClick;
        }

        /// <summary>
        /// Unchecks one button with OnChecked detached; this overload takes a button and is
        /// separate from the public UncheckAll that resets the whole bar.
        /// </summary>
        void UncheckAll(ToggleButton button)
        {
            button.Checked -= OnChecked;
            button.IsChecked = false;
            button.Checked += OnChecked;
        }

        void Assigns(ToggleButton button)
        {
            button.Background = buttonBackground;
        }

        void AssignFont(ToggleButton button)
        {
            // Callers invoke this only after checking buttonFontSize is not null, so the
            // null-forgiving access does not throw.
            button.FontSize = buttonFontSize!.Value;
        }

        void AssignFweight(ToggleButton button)
        {
            button.FontWeight = buttonFontWeight;
        }

        void AssignMargin(ToggleButton button)
        {
            button.Margin = buttonMargin;
        }

        void AssignPadding(ToggleButton button)
        {
            button.Padding = buttonPadding;
        }
    }
}
