/*
 * Builds WPF controls for the views, one call per control. A factory method creates the control
 * and sets the values passed in. Optional values are applied only when the caller supplies them,
 * and templates, styles and brushes are looked up in the application resources by key. Event
 * handlers are attached after the initial state is set, so building a control never calls the
 * caller's handler. SetMenuItemHeader changes an existing menu item instead of creating one.
 * FileDropEventArgs carries dropped file paths together with the point where they were dropped.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using Morph.Controls;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

internal static partial class ControlFactory
{
    /// <summary>
    /// Builds a templated text button. The padding falls back to 3 on every side, while width,
    /// height and margin are set only when given, so an omitted size leaves the button sized by
    /// layout.
    /// </summary>
    public static Button CreateTextButton(
        string text,
        double? width,
        double? height,
        Thickness? margin,
        Thickness? padding,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        RoutedEventHandler? clickHandler
    )
    {
        // Application.FindResource throws when the key is missing, and the cast throws when the
        // resource is not a ControlTemplate. The application resources must therefore be loaded
        // before this method runs, and Application.Current must exist.
        Button result = new()
        {
            Content = text,
            Template = (ControlTemplate)Application.Current.FindResource("bcbabf7e-c1f0-40b9-b244-bc450c070c70" ),
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,

            Padding = padding ?? new (3)
        };

        // Leaving Width unset keeps its default of NaN, so the button measures itself to fit its
        // content and padding.
        if (width.HasValue)
            result.Width = width.Value;

        if (height.HasValue)
            result.Height = height.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The handler is attached only after every property is set, so building the button raises
        // nothing for it.
        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// <see cref="CreateTextButton" /> under the name most views call it by, with or without the padding.
    /// </summary>
    public static Button CreateButton(string text, double? width, double? height, Thickness? margin, Thickness? padding,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? clickHandler)
    {
        // This passes every argument straight through, so both overloads build the same button and
        // take the same template.
        return CreateTextButton(text, width, height, margin, padding, horizontalAlignment, verticalAlignment, clickHandler);
    }

    public static Button CreateButton(string text, double? width, double? height, Thickness? margin,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? clickHandler)
    {
        // Passing null for padding makes CreateTextButton fall back to 3 on every side.
        return CreateTextButton(text, width, height, margin, null, horizontalAlignment, verticalAlignment, clickHandler);
    }

    /// <summary>
    /// Creates a new <see cref="IconLabel" /> instance.
    /// </summary>
    public static IconLabel CreateImageTextButton(
        string? text,
        ImageSource? img,
        double? width,
        double? height,
        double imgSize,
        double txtSize,
        Thickness? margin,
        Thickness? padding,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        string? templateName,
        Orientation orientation,
        dynamic? tag,
        RoutedEventHandler? clickHandler
    )
    {
        // The single imgSize value is written to both IconWidth and IconHeight, so the icon is
        // always square. For example, 16 gives a 16 by 16 icon.
        IconLabel result = new IconLabel()
        {
            Text = text,
            Image = img,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,

            IconWidth = imgSize,
            IconHeight = imgSize,
            Orientation = orientation,

            Tag = tag
        };

        // A null or empty templateName leaves the default template of IconLabel in place. Any
        // other name must exist in the application resources and be a ControlTemplate, or the
        // lookup or the cast throws.
        if (!string.IsNullOrEmpty(templateName))
            result.Template = (ControlTemplate)Application.Current.FindResource(templateName);

        if (width.HasValue)
            result.Width = width.Value;

        if (height.HasValue)
            result.Height = height.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (padding.HasValue)
            result.Padding = padding.Value;

        // Click is attached last, after Tag is set, so a handler can read Tag from the sender when
        // the user clicks.
        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="ImageButton" /> instance.
    /// </summary>
    public static ImageButton CreateImageButton(
        ImageSource? img,
        string? tooltipText,
        double? width,
        double? height,
        double imgWidth,
        double imgHeight,
        Thickness? margin,
        Thickness? padding,
        double? imgMargin,
        bool focusable,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        string? templateName,
        dynamic? tag,
        RoutedEventHandler? clickHandler
    )
    {
        // An empty tooltip string is turned into null, because WPF shows no tooltip at all for
        // null but would pop up an empty box for an empty string. The image size is always set,
        // whereas the outer button size is set only when given.
        ImageButton result = new ImageButton()
        {
            Image = img,
            ToolTip = string.IsNullOrEmpty(tooltipText) ? null : tooltipText,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,

            ImageWidth = imgWidth,
            ImageHeight = imgHeight,
            Focusable = focusable,

            Tag = tag
        };

        // The template swap works as in CreateImageTextButton: it is skipped for null or empty,
        // and an unknown key throws.
        if (!string.IsNullOrEmpty(templateName))
            result.Template = (ControlTemplate)Application.Current.FindResource(templateName);

        if (width.HasValue)
            result.Width = width.Value;

        if (height.HasValue)
            result.Height = height.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (padding.HasValue)
            result.Padding = padding.Value;

        // ImageMargin takes a single double and is assigned only when a value is supplied, so the
        // control keeps its own default otherwise.
        if (imgMargin.HasValue)
            result.ImageMargin = imgMargin.Value;

        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="InfoTile" /> instance.
    /// </summary>
    public static InfoTile CreateImageTile(
        ImageSource img,
        string title,
        string description,
        double? titleWidth,
        double? descWidth,
        Thickness? margin,
        Thickness? padding,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        dynamic tag,
        RoutedEventHandler? clickHandler
    )
    {
        // Title, description, image and tag are always written. The optional arguments below are
        // applied only when present.
        InfoTile result = new InfoTile()
        {
            Title = title,
            Description = description,
            Image = img,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            Tag = tag
        };

        // titleWidth is written to Width and descWidth to Height, each only when it has a value.
        if (titleWidth.HasValue)
            result.Width = titleWidth.Value;

        if (descWidth.HasValue)
            result.Height = descWidth.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (padding.HasValue)
            result.Padding = padding.Value;

        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// This builds any TextBox subclass that has a parameterless constructor, which the new()
    /// constraint guarantees. It applies the shared style from the resources, and unlike the public
    /// text box methods it requires a height while the width stays optional.
    /// </summary>
    private static T CreateStyledTextBox<T>(
        string text,
        double? width,
        double height,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        TextChangedEventHandler? textChanged,
        bool readOnly
    ) where T : TextBox, new()
    {
        // Text is assigned inside the initializer, before TextChanged is hooked up, so the
        // starting text does not trigger the handler.
        T result = new ()
        {
            Text = text,
            Style = (Style)Application.Current.FindResource("0153eb12-ad52-43c9-a380-eaf68bf83d85" ),
            Height = height,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            IsReadOnly = readOnly
        };

        if (width != null)
            result.Width = width.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (textChanged != null)
            result.TextChanged += textChanged;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="TextBox" /> instance.
    /// </summary>
    public static TextBox CreateTextBox(
        string text,
        double? width,
        double? height,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        bool readOnly,
        TextChangedEventHandler? textChanged
    )
    {
        // Builds a multi-line text box. AcceptsReturn lets Enter insert a new line instead of
        // going to a default button, and both scroll bars appear only when the text overflows.
        TextBox result = new TextBox()
        {
            Text = text,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            IsReadOnly = readOnly
        };
        // The template is looked up by a fixed key, so this method throws when the application
        // resources lack that key.
        result.Template = (ControlTemplate)Application.Current.FindResource("e639352d-faf5-404f-9512-be8cdec883ac" );
        result.AcceptsReturn = true;
        result.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        result.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        // A null width or height keeps the default NaN, and the box then sizes to its text up to
        // what the layout allows.
        if (width != null)
            result.Width = width.Value;

        if (height != null)
            result.Height = height.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The handler is attached after Text is set, so the initial text raises no change for it.
        if (textChanged != null)
            result.TextChanged += textChanged;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="Views.ActionTextBox" /> instance: the text box of <see cref="CreateTextBox" />
    /// with its action buttons, taking the change handler before the read-only flag, as its callers pass them.
    /// </summary>
    public static Views.ActionTextBox CreateActionTextBox(
        string? text,
        double? width,
        double? height,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        TextChangedEventHandler? textChanged,
        bool readOnly
    )
    {
        // Unlike CreateTextBox, this sets no template or scrolling options. Whatever ActionTextBox
        // itself defines is kept.
        Views.ActionTextBox result = new Views.ActionTextBox()
        {
            Text = text,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            IsReadOnly = readOnly
        };

        if (width != null)
            result.Width = width.Value;

        if (height != null)
            result.Height = height.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The change handler is attached last, so the starting text is not reported as an edit.
        if (textChanged != null)
            result.TextChanged += textChanged;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="TextBlock" /> instance.
    /// </summary>
    public static TextBlock CreateTextBlock(
        string? text,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        bool wrapping,
        bool trimming,
        bool highlight = false,
        Brush? brush = null,
        double? fontSize = null
    )
    {
        // When no brush is passed, the foreground comes from a shared brush resource, and a
        // missing key throws here. Wrapping and trimming are plain on/off switches, and trimming
        // uses a character ellipsis.
        TextBlock result = new TextBlock()
        {
            VerticalAlignment = verticalAlignment,
            HorizontalAlignment = horizontalAlignment,
            TextWrapping = wrapping ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = trimming ? TextTrimming.CharacterEllipsis : TextTrimming.None,

            Foreground = brush ?? (Brush)Application.Current.FindResource("6d23ba16-fe5c-4c15-9e47-5eba591d1280" )
        };

        // Null or empty text is skipped, which leaves Text at its default rather than assigning
        // null.
        if (!string.IsNullOrEmpty(text))
            result.Text = text;

        if (margin.HasValue)
            result.Margin = margin.Value;

        // highlight only makes the text bold. It does not change colour or size.
        if (highlight)
            result.FontWeight = FontWeights.Bold;

        // Since this branch runs only when fontSize has a value, that value is what gets assigned;
        // with no size the inherited font size stays.
        if (fontSize.HasValue)
            result.FontSize = fontSize ?? 11.0;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="SelectableTextBlock" /> instance: a text block whose text can be selected, with the
    /// arguments of <see cref="CreateTextBlock" /> (a text box has no trimming, so that argument is not used).
    /// </summary>
    public static SelectableTextBlock CreateSelectableTextBlock(
        string? text,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        bool wrapping,
        bool trimming,
        bool highlight,
        Brush? brush
    )
    {
        // This uses the same foreground fallback as CreateTextBlock, so the same resource key must
        // exist when no brush is passed.
        SelectableTextBlock result = new SelectableTextBlock()
        {
            VerticalAlignment = verticalAlignment,
            HorizontalAlignment = horizontalAlignment,
            TextWrapping = wrapping ? TextWrapping.Wrap : TextWrapping.NoWrap,
            Foreground = brush ?? (Brush)Application.Current.FindResource("6d23ba16-fe5c-4c15-9e47-5eba591d1280")
        };

        // Null or empty text is left unassigned, as in CreateTextBlock.
        if (!string.IsNullOrEmpty(text))
            result.Text = text;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (highlight)
            result.FontWeight = FontWeights.Bold;

        return result;
    }

    /// <summary>
    /// Builds an EllipsisTextBlock. It sets no foreground, so the colour is inherited from the
    /// parent, and the font size is set only when given.
    /// </summary>
    public static EllipsisTextBlock CreateTextLabel(
        string text,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        bool wrapping,
        bool trimming,
        bool highlight,
        double? fontSize
    )
    {
        // Text is assigned as given, and a null value reaches the control unchanged.
        EllipsisTextBlock result = new EllipsisTextBlock
        {
            Text = text,
            VerticalAlignment = verticalAlignment,
            HorizontalAlignment = horizontalAlignment,
            TextWrapping = wrapping ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = trimming ? TextTrimming.CharacterEllipsis : TextTrimming.None
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (highlight)
            result.FontWeight = FontWeights.Bold;

        if (fontSize.HasValue)
            result.FontSize = fontSize.Value;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="LinkTextBlock" /> instance. Handles the <see cref="LinkTextBlock.Clicked" /> event.
    /// </summary>
    public static LinkTextBlock CreateLinkTextBlock(
        string text,
        Thickness? margin,
        RoutedEventHandler? click,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        string? templateName,
        dynamic? tag,
        bool wrapping,
        bool trimming,
        string? tooltip
    )
    {
        // The link text, wrapping, trimming and tooltip are always set. A null tooltip simply
        // means no tooltip is shown.
        LinkTextBlock result = new LinkTextBlock()
        {
            LinkText = text,
            VerticalAlignment = verticalAlignment,
            HorizontalAlignment = horizontalAlignment,
            TextWrapping = wrapping ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = trimming ? TextTrimming.CharacterEllipsis : TextTrimming.None,
            ToolTip = tooltip
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The caller's handler goes on the Clicked event of the control rather than on a Click
        // event.
        if (click != null)
            result.Clicked += click;

        // Tag is written even when null, which overwrites any value the control may set itself.
        result.Tag = tag;
        
        // templateName is looked up as a Style and placed in LinkStyle, so the resource under that
        // key must be a Style, not a ControlTemplate.
        if (!string.IsNullOrEmpty(templateName))
            result.LinkStyle = (Style)Application.Current.FindResource(templateName);

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="Views.AutoScrollViewer" /> around the content, in the form the panels call
    /// (content, whether the content scrolls by items, and the two bar visibilities).
    /// </summary>
    public static Views.AutoScrollViewer CreateScrollViewer(object content, bool canContentScroll, ScrollBarVisibility hbar, ScrollBarVisibility vbar)
    {
        // Focusable is false, so Tab moves straight into the content rather than stopping on the
        // viewer. When CanContentScroll is true, a panel that supports it scrolls item by item;
        // when false, the viewer scrolls by pixels.
        return new Views.AutoScrollViewer()
        {
            HorizontalScrollBarVisibility = hbar,
            VerticalScrollBarVisibility = vbar,
            Focusable = false,

            Content = content,
            CanContentScroll = canContentScroll
        };
    }

    /// <summary>
    /// Creates a new <see cref="ScrollHost" /> instance.
    /// </summary>
    public static ScrollHost CreateContentScroller(
        object content,
        bool canContentScroll,
        Thickness? margin,
        ScrollBarVisibility hbar,
        ScrollBarVisibility vbar,
        Brush? bckg
    )
    {
        // Builds the same kind of non-focusable scroller as CreateScrollViewer, with an optional
        // margin and background on top.
        ScrollHost result = new ScrollHost()
        {
            HorizontalScrollBarVisibility = hbar,
            VerticalScrollBarVisibility = vbar,
            Focusable = false,

            Content = content,
            CanContentScroll = canContentScroll
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        // A null background leaves the ScrollHost default, which can be transparent and then would
        // not catch mouse input on empty areas.
        if (bckg != null)
            result.Background = bckg;

        return result;
    }

    /// <summary>
    /// Builds an Image with a fixed size, which is always set. When img is null the element keeps
    /// that size but draws nothing.
    /// </summary>
    public static Image CreateImage(
        ImageSource? img,
        double width,
        double height,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        string? tooltipText
    )
    {
        // The tooltip is assigned even when null or empty. Only CreateImageButton maps an empty
        // string to null.
        Image result = new Image()
        {
            Source = img,
            Width = width,
            Height = height,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            ToolTip = tooltipText
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="Border" /> instance.
    /// </summary>
    public static Border CreateBorder(
        UIElement content,
        string? backgroundResourceKey,
        string? borderResourceKey,
        Thickness? borderThickness = null,
        Thickness? margin = null,
        CornerRadius? cornerRadius = null,
        Thickness? padding = null
    )
    {
        // The border thickness defaults to 1 on every side. That border is invisible unless a
        // border brush key is given, because no BorderBrush is set otherwise.
        Border result = new Border()
        {
            BorderThickness = borderThickness ?? new (1),
            Child = content,
            Focusable = false
        };

        // Each brush is looked up only when its key is non-empty, and a key that is present but
        // unknown throws.
        if (!string.IsNullOrEmpty(backgroundResourceKey))
            result.Background = (Brush)Application.Current.FindResource(backgroundResourceKey);

        if (!string.IsNullOrEmpty(borderResourceKey))
            result.BorderBrush = (Brush)Application.Current.FindResource(borderResourceKey);
        
        if (margin != null)
            result.Margin = margin.Value;

        if (cornerRadius != null)
            result.CornerRadius = cornerRadius.Value;

        if (padding != null)
            result.Padding = padding.Value;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="IconMenuItem" /> instance. Handles
    /// the <see cref="MenuItem" />'s <see cref="MenuItem.Click"/> event.
    /// </summary>
    public static IconMenuItem CreateIconMenuItem(
        string header,
        ImageSource? img,
        string? tooltip,
        dynamic? tag,
        RoutedEventHandler? clickHandler
    )
    {
        // The header passes through WpfUtil.RemoveMnemonic before it is shown. The image goes to
        // IconImage, and Tag is stored for the click handler to read.
        IconMenuItem result = new IconMenuItem()
        {
            Header = WpfUtil.RemoveMnemonic(header),
            ToolTip = tooltip,
            IconImage = img,
            Tag = tag
        };

        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="MenuItem" /> instance. Handles
    /// the <see cref="MenuItem" />'s <see cref="MenuItem.Click"/> event.
    /// </summary>
    public static MenuItem CreateMenuItem(
        string header,
        RoutedEventHandler? clickHandler = null,
        dynamic? tag = null,
        string? tooltip = null,
        string? templateKey = null
    )
    {
        // The optional arguments default to null, so CreateMenuItem("Open") gives a plain item
        // with no handler, tag, tooltip or custom template.
        MenuItem result = new()
        {
            Header = WpfUtil.RemoveMnemonic(header),
            ToolTip = tooltip,
            Tag = tag
        };

        // The template key is optional, and the resource under it must be a ControlTemplate.
        if (!string.IsNullOrEmpty(templateKey))
            result.Template = (ControlTemplate)Application.Current.FindResource(templateKey);

        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="RadioButton" /> instance.
    /// </summary>
    public static RadioButton CreateLabeledRadioButton(
        string? text,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        RoutedEventHandler? clickHandler
    ) => CreateRadioButton(
        content: CreateTextLabel(
            text: text!,
            margin: default(Thickness?),
            horizontalAlignment: HorizontalAlignment.Stretch,
            verticalAlignment: VerticalAlignment.Center,
            wrapping: true,
            trimming: false,
            highlight: false,
            fontSize: default(double?)
        ),
        margin: margin,
        horizontalAlignment: horizontalAlignment,
        verticalAlignment: verticalAlignment,
        clickHandler: clickHandler
    );

    /// <summary>
    /// Builds a radio button around any content. The content is centred vertically and left-aligned
    /// inside the button, and the style comes from a fixed resource key.
    /// </summary>
    public static RadioButton CreateRadioButton(
        object content,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        RoutedEventHandler? clickHandler
    )
    {
        RadioButton result = new RadioButton()
        {
            Content = content,
            VerticalAlignment = verticalAlignment,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = horizontalAlignment,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Style = (Style)Application.Current.FindResource("99c61cfa-4b83-4d1c-846d-a3fde2f608f4" )
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The handler is attached to Checked, so it runs when the button becomes checked. Clicking
        // a button that is already checked does not call it, and neither does unchecking it.
        if (clickHandler != null)
            result.Checked += clickHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="StackPanel" /> instance.
    /// </summary>
    public static StackPanel CreateStackPanel(
        Orientation orientation,
        Thickness? margin = null,
        Brush? bckg = null,
        HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment verticalAlignment = VerticalAlignment.Stretch
    )
    {
        // Defaults produce a stretched, non-focusable panel. The margin and background are set
        // only when supplied.
        StackPanel result = new StackPanel()
        {
            Orientation = orientation,
            Focusable = false,

            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (bckg != null)
            result.Background = bckg;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="DockPanel" /> instance.
    /// </summary>
    public static DockPanel CreateDockPanel(
        bool lastChildFill,
        Thickness? margin = null,
        Brush? bckg = null
    )
    {
        // With lastChildFill true, the last child added takes the space left over once the other
        // docked children are placed.
        DockPanel result = new DockPanel()
        {
            LastChildFill = lastChildFill,
            Focusable = false
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (bckg != null)
            result.Background = bckg;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="CheckBoxEx" /> instance. Handles the <see cref="ToggleButton" />'s
    /// <see cref="ToggleButton.Checked" /> and <see cref="ToggleButton.Unchecked" /> events.
    /// </summary>
    public static CheckBoxEx CreateCheckBox(
        object content,
        bool? isChecked,
        Thickness? margin,
        dynamic? tag,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        RoutedEventHandler? checkHandler,
        RoutedEventHandler? uncheckHandler
    )
    {
        // A null isChecked puts the box in its indeterminate state. The left padding of 5 leaves a
        // gap between the box and its content.
        CheckBoxEx result = new CheckBoxEx()
        {
            Content = content,
            IsChecked = isChecked,
            Padding = new Thickness(5, 0, 0, 0),
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            Tag = tag
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        // Handlers are attached after IsChecked is set in the initializer, so a box created as
        // checked does not call checkHandler during construction.
        if (checkHandler != null)
            result.Checked += checkHandler;

        if (uncheckHandler != null)
            result.Unchecked += uncheckHandler;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="GroupedComboBox" /> instance.
    /// </summary>
    public static GroupedComboBox CreateItemComboBox(
        IEnumerable? items,
        double? width,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        SelectionChangedEventHandler? selectionChanged
    )
    {
        // The height is fixed at 24 for every combo box made here, while the width is optional.
        GroupedComboBox result = new GroupedComboBox()
        {
            Height = 24,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment
        };

        if (width.HasValue)
            result.Width = width.Value;

        // ItemsSource is assigned before SelectionChanged is hooked up, so any selection change
        // caused by loading the items does not reach the handler.
        if (items != null)
            result.ItemsSource = items;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (selectionChanged != null)
            result.SelectionChanged += selectionChanged;

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="EnumComboBox" /> instance.
    /// </summary>
    public static EnumComboBox CreateEnumComboBox(
        double? width,
        Thickness? margin,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        SelectionChangedEventHandler? selectionChanged
    )
    {
        // This uses the same fixed height of 24 as CreateItemComboBox. No items are passed here,
        // so EnumComboBox supplies its own.
        EnumComboBox result = new EnumComboBox()
        {
            Height = 24,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment
        };

        if (width.HasValue)
            result.Width = width.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (selectionChanged != null)
            result.SelectionChanged += selectionChanged;

        return result;
    }

    /// <summary>
    /// Replaces the header of an existing menu item with a TextBlock that reads the title, then the
    /// text in bold, then the tooltip text.
    /// </summary>
    public static void SetMenuItemHeader(
        MenuItem target,
        string title,
        string text,
        string tooltip,
        bool bold
    )
    {
        // RemoveMnemonic and RemoveNewLines run first, so the length test below sees the cleaned
        // text.
        text = StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(text));

        // Text longer than 100 characters goes through StringUtil.Left with 100, and the bold flag
        // is forced on so the ellipsis step below runs. For example, 150 characters are cut and
        // then get "…".
        if (text.Length > 100)
        {
            text = StringUtil.Left(text, 100);
            bold = true;
        }

        // The bold flag only controls the trailing ellipsis. The Run below is always bold,
        // whatever the caller passed.
        if (bold)
            text = StringUtil.AppendIfNotEndsWith(text, "…", false);

        TextBlock textBlock = new TextBlock();
        // The title is followed by a space so that it does not run into the bold text.
        textBlock.Inlines.Add(title + " ");
        textBlock.Inlines.Add(new Run(text)
        {
            FontWeight = FontWeights.Bold
        });

        // The tooltip argument is shown as trailing plain text in the header, not as a ToolTip,
        // and it is left out when empty.
        if (!string.IsNullOrEmpty(tooltip))
            textBlock.Inlines.Add(" " + tooltip);

        target.Header = textBlock;
    }

    /// <summary>
    /// Creates a new <see cref="Rectangle" /> instance. Use this to create a vertical separator between elements.
    /// </summary>
    public static Rectangle CreateVerticalSeparator(
        double? height,
        Thickness? margin,
        Brush? bckg
    )
    {
        // The line is 1 unit wide and filled gray unless a brush is passed.
        Rectangle result = new Rectangle()
        {
            Width = 1,
            Fill = bckg ?? Brushes.Gray
        };

        // With a height, the line is that tall and centred vertically. Without one, it stretches
        // to the full height of its slot.
        if (height.HasValue)
        {
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Height = height.Value;
        }
        else
        {
            result.VerticalAlignment = VerticalAlignment.Stretch;
        }

        // The margin defaults to 3 on every side, so separators keep a gap from their neighbours.
        result.Margin = margin ?? new Thickness(3);

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="Rectangle" /> instance. Use this to create an horizontal separator between elements.
    /// </summary>
    public static Rectangle CreateHorizontalSeparator(
        double? width,
        Thickness? margin,
        Brush? bckg
    )
    {
        // This mirrors CreateVerticalSeparator: the line is 1 unit tall, and it has a centred
        // fixed width or stretches when no width is given.
        Rectangle result = new Rectangle()
        {
            Height = 1,
            Fill = bckg ?? Brushes.Gray
        };

        if (width.HasValue)
        {
            result.HorizontalAlignment = HorizontalAlignment.Center;
            result.Width = width.Value;
        }
        else
        {
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        result.Margin = margin ?? new Thickness(3);

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="System.Windows.Threading.DispatcherTimer" /> instance.
    /// </summary>
    public static System.Windows.Threading.DispatcherTimer CreateTimer(
        int interval,
        bool start,
        EventHandler? tickHandler
    )
    {
        // The interval is in milliseconds, so 500 gives a tick every half second. The timer runs
        // on the dispatcher of the calling thread, so ticks arrive there.
        System.Windows.Threading.DispatcherTimer result = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(interval)
        };

        // The handler is attached before Start, so no tick can fire without it.
        if (tickHandler != null)
            result.Tick += tickHandler;

        // When start is false, the caller must call Start on the returned timer before it ticks.
        if (start)
            result.Start();

        return result;
    }

    /// <summary>
    /// Creates a new <see cref="NumericTextBox" />.
    /// </summary>
    public static Views.NumericTextBox CreateDecimalTextBox(
        double? width,
        Thickness? margin,
        bool allowDecimals,
        decimal? minimum,
        decimal? maximum,
        HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment,
        TextChangedEventHandler? textChanged
    )
    {
        // The height is fixed at 24, the same as the combo boxes, so these controls line up in a
        // row. Minimum, maximum and the decimal switch are passed through as given.
        Views.NumericTextBox result = new Views.NumericTextBox
        {
            Height = 24,
            Minimum = minimum,
            Maximum = maximum,
            AllowDecimals = allowDecimals,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment
        };

        if (width.HasValue)
            result.Width = width.Value;

        if (margin.HasValue)
            result.Margin = margin.Value;

        // The change handler is attached after construction, so it sees only later edits.
        if (textChanged != null)
            result.TextChanged += textChanged;

        return result;
    }

    /// <summary>
    /// Builds a Path with no geometry, so the caller must set Data before anything is drawn. Layout
    /// rounding and pixel snapping keep thin strokes sharp.
    /// </summary>
    public static Path CreatePath(
        Brush stroke,
        double thickness,
        dynamic? tag
    )
    {
        Path result = new Path()
        {
            Stroke = stroke,
            StrokeThickness = thickness,
            UseLayoutRounding = true,
            SnapsToDevicePixels = true,
            Tag = tag
        };

        return result;
    }
}

/// <summary>
/// Event data for a file drop: the dropped paths plus the point of the drop.
/// </summary>
public sealed class FileDropEventArgs : EventArgs
{
    #region CONSTRUCTORS

    /// <summary>
    /// Creates a new <see cref="FileDropEventArgs" /> instance.
    /// </summary>
    public FileDropEventArgs(
        string[] items,
        Point location
    )
    {
        // The array is kept as passed, with no copy and no null check, so GetFiles returns that
        // same instance.
        SetFiles(items);
        Location = location;
    }

    #endregion


    #region METHODS

    /// <summary>
    /// Gets the files.
    /// </summary>
    public string[] GetFiles()
    {
        // The stored array itself is returned, so a change to its elements by one handler is seen
        // by every later reader.
        return this.items;
    }

    /// <summary>
    /// Sets the files.
    /// </summary>
    public void SetFiles(string[] value)
    {
        items = value;
    }

    #endregion


    #region PROPERTIES

    /// <summary>
    /// The empty array is the value only until the constructor calls SetFiles, which always
    /// replaces it.
    /// </summary>
    private string[] items = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    public Point Location { get; set; }

    #endregion
}
