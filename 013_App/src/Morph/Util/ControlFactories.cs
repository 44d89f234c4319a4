/*
 * Builds WPF controls in code with the application's look applied. Each factory creates one
 * control, sets its fixed properties, and looks up templates, styles and brushes from the
 * application resources by key. It then applies only the optional sizes, margins, tags and event
 * handlers that the caller passed. Every lookup goes through Application.Current, so the matching
 * resource keys must be loaded, because FindResource throws when a key is missing.
 * CreateRadioButtonWithTextBlock combines two factories. SetValueMenuHeader rewrites the header of
 * an existing menu item instead of creating a control.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts.Util;

namespace Morph.Util
{
    internal static partial class ControlFactories
    {
        /// <summary>
        /// A null width or height leaves the WPF default of NaN (auto size), and a null margin
        /// keeps the default zero Thickness. Passing a value pins that dimension; for example, w =
        /// 80 fixes the width at 80 device-independent units.
        /// </summary>
        public static Button CreateButton(string text, double? w = null, double? h = null, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center,
            RoutedEventHandler click=null)
        {
            // FindResource returns the template value at call time, so later changes to the
            // "MorphButton" resource do not reach buttons that already exist.
            var result = new Button
            {
                Content = text,
                Template = (ControlTemplate) Application.Current.FindResource("MorphButton"),
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                Padding = new Thickness(3),
            };

            // A nullable value is copied only when the caller passed one, which keeps defaults
            // untouched; the other optional arguments follow the same pattern.
            if (w != null)
                result.Width = (double) w;

            if (h != null)
                result.Height = (double) h;

            if (margin != null)
                result.Margin = (Thickness) margin;

            // The handler is attached before the button is returned, so it receives clicks from
            // the first one.
            if (click != null)
                result.Click += click;

            return result;
        }

        /// <summary>
        /// Image size defaults to 16x16, independent of the button's own optional width and height.
        /// </summary>
        public static ImageTextButton CreateImageTextButton(string text, ImageSource image, double? w = null, double? h = null, double wImg = 16, double hImg = 16, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, string templateName=null, RoutedEventHandler click = null)
        {
            var result = new ImageTextButton
            {
                Text = text,
                Image = image,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                ImageWidth = wImg,
                ImageHeight = hImg,
            };

            // Without a template name the control keeps whatever template its type supplies; with
            // one, the named resource replaces it.
            if (!string.IsNullOrEmpty(templateName))
                result.Template = (ControlTemplate) Application.Current.FindResource(templateName);

            if (w != null)
                result.Width = (double)w;

            if (h != null)
                result.Height = (double)h;

            if (margin != null)
                result.Margin = (Thickness)margin;

            if (click != null)
                result.Click += click;

            return result;
        }

        public static ImageButton CreateImageButton(ImageSource image, string toolTipText=null, double? w = null, double? h = null, double wImg = 16, double hImg = 16, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, string templateName = null,
            RoutedEventHandler click = null)
        {
            // An empty tooltip string becomes null, so the button gets no tooltip rather than an
            // empty one.
            var result = new ImageButton
            {
                Image = image,
                ToolTip = string.IsNullOrEmpty(toolTipText) ? null : toolTipText,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                ImageWidth = wImg,
                ImageHeight = hImg,
            };

            if (!string.IsNullOrEmpty(templateName))
                result.Template = (ControlTemplate)Application.Current.FindResource(templateName);

            if (w != null)
                result.Width = (double)w;

            if (h != null)
                result.Height = (double)h;

            if (margin != null)
                result.Margin = (Thickness)margin;

            if (click != null)
                result.Click += click;

            return result;
        }

        /// <summary>
        /// Unlike the button factories, height is not nullable here: it defaults to 24 and is
        /// always set.
        /// </summary>
        public static TextBox CreateSingleLineTextBox(string text = null, double? w = null, double h = 24, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment verticalAlignment = VerticalAlignment.Center,
            TextChangedEventHandler textChanged=null)
        {
            // The style is looked up once, so a missing "MorphSingleLineTextBoxStyle" key throws
            // during construction.
            var result = new TextBox
            {
                Text = text,
                Style = (Style)Application.Current.FindResource("MorphSingleLineTextBoxStyle"),
                Height = h,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
            };

            if (w != null)
                result.Width = (double) w;

            if (margin != null)
                result.Margin = (Thickness) margin;

            if (textChanged!=null)
                result.TextChanged += textChanged;

            return result;
        }

        /// <summary>
        /// wrap selects WrapWithOverflow, which breaks at spaces but lets a single long word
        /// overflow. ellipsis trims with a character ellipsis only when the text does not fit.
        /// </summary>
        public static TextBlock CreateTextBlock(string text, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment verticalAlignment = VerticalAlignment.Center, bool wrap=false, bool ellipsis = false, bool bold = false)
        {
            var result = new TextBlock
            {
                VerticalAlignment = verticalAlignment,
                HorizontalAlignment = horizontalAlignment,
                TextWrapping = wrap ? TextWrapping.WrapWithOverflow : TextWrapping.NoWrap,
                TextTrimming = ellipsis ? TextTrimming.CharacterEllipsis : TextTrimming.None,
                Foreground = (Brush)Application.Current.FindResource("ControlTextBrush"),
            };

            // Text is assigned only when it is non-empty, so a null text leaves the TextBlock at
            // its default empty Text.
            if (!string.IsNullOrEmpty(text))
                result.Text = text;

            if (margin != null)
                result.Margin = (Thickness)margin;

            if (bold)
                result.FontWeight = FontWeights.Bold;

            return result;
        }

        /// <summary>
        /// Unlike CreateTextBlock, this sets Text directly, even when null, and sets no foreground
        /// brush or bold option.
        /// </summary>
        public static TextBlockEx CreateTextBlockEx(string text, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment verticalAlignment = VerticalAlignment.Center, bool wrap = false,
            bool ellipsis = false)
        {
            var result = new TextBlockEx
            {
                Text = text,
                VerticalAlignment = verticalAlignment,
                HorizontalAlignment = horizontalAlignment,
                TextWrapping = wrap ? TextWrapping.WrapWithOverflow : TextWrapping.NoWrap,
                TextTrimming = ellipsis ? TextTrimming.CharacterEllipsis : TextTrimming.None,
            };

            if (margin != null)
                result.Margin = (Thickness)margin;

            return result;
        }

        /// <summary>
        /// Tag is always assigned, so null clears it. A click handler can read it from the sender
        /// to tell labels apart.
        /// </summary>
        public static HyperlinkLabel CreateHyperlinkLabel(string text, Thickness? margin=null, RoutedEventHandler click=null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, string linkStyleName = null, object tag=null, bool wrap = false,
            bool ellipsis = false, string toolTip = null)
        {
            var result = new HyperlinkLabel
            {
                LinkText = text,
                VerticalAlignment = verticalAlignment,
                HorizontalAlignment = horizontalAlignment,
                TextWrapping = wrap ? TextWrapping.WrapWithOverflow : TextWrapping.NoWrap,
                TextTrimming = ellipsis ? TextTrimming.CharacterEllipsis : TextTrimming.None,
                ToolTip = toolTip,
            };

            if (margin != null)
                result.Margin = (Thickness)margin;

            if (click != null)
                result.Click += click;

            result.Tag = tag;

            // The link style is applied only when a style name is given; otherwise LinkStyle keeps
            // the control's own value.
            if (!string.IsNullOrEmpty(linkStyleName))
                result.LinkStyle = (Style)Application.Current.FindResource(linkStyleName);

            return result;
        }

        /// <summary>
        /// Defaults give vertical scrolling only, with the horizontal bar disabled.
        /// canContentScroll true asks for logical, item-by-item scrolling when the content supports
        /// it.
        /// </summary>
        public static ScrollViewerEx CreateScrollViewerEx(object content, bool canContentScroll = true, Thickness? margin = null, ScrollBarVisibility horizontalScrollBarVisibility = ScrollBarVisibility.Disabled, ScrollBarVisibility verticalScrollBarVisibility = ScrollBarVisibility.Auto)
        {
            var result = new ScrollViewerEx()
            {
                HorizontalScrollBarVisibility = horizontalScrollBarVisibility,
                VerticalScrollBarVisibility = verticalScrollBarVisibility,
                Focusable = false,
                Content = content,
                CanContentScroll = canContentScroll,
            };

            if (margin != null)
                result.Margin = (Thickness)margin;

            return result;
        }

        /// <summary>
        /// Width and height are always set and default to 16, matching the image size the button
        /// factories use.
        /// </summary>
        public static Image CreateImage(ImageSource source, double w = 16, double h = 16, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, string toolTip = null)
        {
            var result = new Image
            {
                Source = source,
                Width = w,
                Height = h,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                ToolTip = toolTip,
            };

            if (margin != null)
                result.Margin = (Thickness) margin;

            return result;
        }

        /// <summary>
        /// Both brushes are resolved by resource key. With the defaults the border uses
        /// "NormalBackgroundBrush" and "NormalBorderBrush", and a null borderThickness gives a
        /// uniform thickness of 1.
        /// </summary>
        public static Border CreateBorder(UIElement child = null, string backgroundBrushName = "NormalBackgroundBrush", string borderBrushName = "NormalBorderBrush", Thickness? borderThickness = null,
            Thickness? margin = null, CornerRadius? cornerRadius = null)
        {
            var result = new Border
            {
                Background = (Brush)Application.Current.FindResource(backgroundBrushName),
                BorderBrush = (Brush)Application.Current.FindResource(borderBrushName),
                BorderThickness = borderThickness ?? new Thickness(1),
                Child = child,
                Focusable = false,
            };

            if (margin != null)
                result.Margin = (Thickness)margin;

            // Corner radius is set only when given, so square corners are the default.
            if (cornerRadius != null)
                result.CornerRadius = (CornerRadius) cornerRadius;

            return result;
        }

        /// <summary>
        /// The header is the text after WpfUtil.RemoveMnemonic. The icon is passed through
        /// IconSource on MenuItemEx.
        /// </summary>
        public static MenuItemEx CreateMenuItemEx(string text, ImageSource iconSource, string toolTip = null,
            object tag = null, RoutedEventHandler click = null)
        {
            var result = new MenuItemEx()
            {
                Header = WpfUtil.RemoveMnemonic(text),
                ToolTip = toolTip,
                IconSource = iconSource,
                Tag = tag,
            };

            if (click != null)
                result.Click += click;

            return result;
        }

        /// <summary>
        /// This is the same as CreateMenuItemEx without an icon and with a plain MenuItem. Note the
        /// different parameter order, with click second here.
        /// </summary>
        public static MenuItem CreateMenuItem(string text, RoutedEventHandler click = null,
            object tag = null, string toolTip = null)
        {
            var result = new MenuItem()
            {
                Header = WpfUtil.RemoveMnemonic(text),
                ToolTip = toolTip,
                Tag = tag,
            };

            if (click != null)
                result.Click += click;

            return result;
        }

        /// <summary>
        /// The text is wrapped in a wrapping TextBlock, so long labels wrap and take the themed
        /// foreground. Only margin, alignment and the Checked handler pass on to CreateRadioButton.
        /// </summary>
        public static RadioButton CreateRadioButtonWithTextBlock(string text, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, RoutedEventHandler @checked = null)
        {
            return CreateRadioButton(CreateTextBlock(text, wrap:true), margin: margin, horizontalAlignment: horizontalAlignment, verticalAlignment: verticalAlignment, @checked: @checked);
        }

        public static RadioButton CreateRadioButton(object content, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center, RoutedEventHandler @checked = null)
        {
            // The content is centered vertically and left-aligned inside the radio button,
            // whatever the outer alignment is.
            var result = new RadioButton
            {
                Content = content,
                VerticalAlignment = verticalAlignment,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = horizontalAlignment,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Template = (ControlTemplate) Application.Current.FindResource("MorphRadioButton"),
            };

            if (margin!=null)
                result.Margin = (Thickness) margin;

            // Only Checked is wired. Unchecking a radio button because another in its group was
            // checked raises Unchecked, which this factory does not subscribe to.
            if (@checked != null)
                result.Checked += @checked;

            return result;
        }

        /// <summary>
        /// Background is set only when given. A null background leaves the panel's empty areas not
        /// hit-testable, so mouse events there pass through.
        /// </summary>
        public static StackPanel CreateStackPanel(Orientation orientation = Orientation.Vertical, Thickness? margin = null,
            Brush background = null)
        {
            var result = new StackPanel()
            {
                Orientation = orientation,
                Focusable = false,
            };

            if (margin != null)
                result.Margin = (Thickness) margin;

            if (background != null)
                result.Background = background;

            return result;
        }

        /// <summary>
        /// isChecked null sets the check box to the indeterminate state. The left padding of 5
        /// spaces the content from the box.
        /// </summary>
        public static CheckBoxEx CreateCheckBox(object content, bool? isChecked, Thickness? margin = null,
            object tag = null, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Center,
            RoutedEventHandler @checked = null, RoutedEventHandler @unchecked = null)
        {
            var result = new CheckBoxEx
            {
                Content = content,
                IsChecked = isChecked,
                Padding = new Thickness(5,0,0,0),
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                Tag = tag,
            };

            if (margin != null)
                result.Margin = (Thickness) margin;

            // Checked and Unchecked are wired separately. A transition to the indeterminate state
            // raises Indeterminate, which is not wired here.
            if (@checked != null)
                result.Checked += @checked;

            if (@unchecked != null)
                result.Unchecked += @unchecked;

            return result;
        }

        public static ComboBoxEx CreateComboBox(IEnumerable itemsSource = null, double? w = null, Thickness? margin = null,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment verticalAlignment = VerticalAlignment.Center,
            SelectionChangedEventHandler selectionChanged = null)
        {
            // Height is fixed at 24, the same as the default for CreateSingleLineTextBox.
            var result = new ComboBoxEx
            {
                Height = 24,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
            };

            if (w != null)
                result.Width = (double) w;

            // ItemsSource is left unset when null, so callers can still fill Items directly. Once
            // ItemsSource is set, Items becomes read-only.
            if (itemsSource != null)
                result.ItemsSource = itemsSource;

            if (margin != null)
                result.Margin = (Thickness) margin;

            if (selectionChanged != null)
                result.SelectionChanged += selectionChanged;

            return result;
        }

        /// <summary>
        /// The header is built as normal text followed by a bold value, for example "Filter: " then
        /// a bold value. The value is capped at 100 characters and can get a trailing ellipsis.
        /// </summary>
        public static void SetValueMenuHeader(MenuItem menuItem, string text, string value, bool ellispis = false)
        {
            // Newlines are removed so the value stays on one line in the menu.
            value = StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(value));
            // For a 150-character value, Left(100) keeps the first 100 characters and forces the
            // ellipsis flag, so "..." is appended.
            if (value.Length > 100)
            {
                value = value.Left(100);
                ellispis = true;
            }

            // AppendIfNotEndsWith avoids a doubled "..." when the value already ends with one.
            if (ellispis)
                value = value.AppendIfNotEndsWith("...");

            var result = new TextBlock();

            // First the normal text, then the bold value
            result.Inlines.Add(text + ' ');
            result.Inlines.Add(new System.Windows.Documents.Run(value) { FontWeight = FontWeights.Bold });
            // The header is replaced by a TextBlock, so any earlier string header is discarded.
            menuItem.Header = result;
        }
    }
}
