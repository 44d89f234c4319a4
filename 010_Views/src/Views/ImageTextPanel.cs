using Morph.Controls;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Views;

/// <summary>
/// UserControl for displaying a text title with an optional image next to it
/// </summary>
internal class ImageTextPanel : UserControl
{
    private readonly Image question;
    private readonly TextBlock text;

    /// <summary>
    /// Left protected so derived panels can add rows, columns and styling around the image and
    /// text.
    /// </summary>
    protected Grid grid;
    protected Border border;

    /// <summary>
    /// A dependency property for the Text property
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(ImageTextPanel),
        new UIPropertyMetadata(null, OnTextChanged));

    /// <summary>
    /// Gets or sets the title text
    /// </summary>
    public virtual string? Text
    {
        get { return (string?)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ImageTextPanel)d).OnTextChanged(e.NewValue as string);
    }

    /// <summary>
    ///  Creates a new instance of ImageTextPanel class
    /// </summary>
    public ImageTextPanel()
    {
        border = new Border();

        grid = new Grid();
        // Column 0 sizes to the image and column 1 takes the remaining width for the text.
        WpfUtil.AddGridColumns(grid, [GridLength.Auto, new GridLength(1, GridUnitType.Star)]);

        text = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null);
        // Caps the text height at 200 so long titles do not grow the panel without limit.
        text.MaxHeight = 200;

        // The image starts with no source; setting Image controls whether it is shown.
        question = ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
        WpfUtil.AddToGrid(question, grid, 0, 0, 1, 1);
        WpfUtil.AddToGrid(text, grid, 1, 0, 1, 1);
        border.Child = grid;
        Content = border;
    }

    /// <summary>
    /// Refreshes the title control
    /// </summary>
    /// <param name="value">The new title name</param>
    public virtual void OnTextChanged(string? value)
    {
        text.Text = value;
    }

    /// <summary>
    /// Gets the inlines of the title text
    /// </summary>
    public InlineCollection GetInlines()
    {
        return text.Inlines;
    }

    public ImageSource? Image
    {
        get
        {
            return question.Source;
        }
        set
        {
            question.Source = value;
            // Visibility follows the source, so assigning null hides the image and frees column 0.
            WpfUtil.SetVisibility((question.Source != null), question);
        }
    }

    /// <summary>
    /// Gets or sets the width of the image shown
    /// </summary>
    public double ImageWidth
    {
        get { return question.Width; }
        set { question.Width = value; }
    }

    /// <summary>
    /// Gets or sets the height of the image shown
    /// </summary>
    public double ImageHeight
    {
        get { return question.Height; }
        set { question.Height = value; }
    }

    /// <summary>
    /// Gets or sets the horizontal alignment characteristics of any content inside this control
    /// </summary>
    public HorizontalAlignment ContentHorizontalAlignment
    {
        get { return grid.HorizontalAlignment; }
        set { grid.HorizontalAlignment = value; }
    }

    /// <summary>
    /// Gets or sets the vertical alignment characteristics of any content inside this control
    /// </summary>
    public VerticalAlignment ContentVerticalAlignment
    {
        get { return grid.VerticalAlignment; }
        set { grid.VerticalAlignment = value; }
    }

    /// <summary>
    /// Adds a button under the title text with the provided values in a new control row
    /// </summary>
    /// <param name="content">The text for the button</param>
    /// <param name="width">The width for the button</param>
    /// <param name="topMargin">The top margin that the button in order to separate it from the text title</param>
    /// <param name="alignment">The horizontal alignment characteristic for the button</param>
    /// <param name="click">The method to call when the button is clicked</param>
    /// <returns>The button</returns>
    public Button AddRowButton(string content, double? width, double topMargin, HorizontalAlignment alignment, RoutedEventHandler click)
    {
        // The first call appends two Auto rows (title and button); later calls append one Auto
        // row each, and the button is placed in the last row so buttons stack downwards.
        if (grid.RowDefinitions.Count == 0)
        {
            WpfUtil.AddGridRows(grid, [GridLength.Auto, GridLength.Auto]);
        }
        else
        {
            WpfUtil.AddGridRows(grid, [GridLength.Auto]);
        }

        var result = ControlFactory.CreateTextButton(content, width, 24.0, new Thickness(5, topMargin, 5, 5), new Thickness(5, 0, 5, 0), alignment, VerticalAlignment.Center, click);
        // Spans both original columns so the button sits under the image and the text together.
        WpfUtil.AddToGrid(result, grid, 0, grid.RowDefinitions.Count - 1, 2, 1);
        return result;
    }

    /// <summary>
    /// Adds a button in a new column after the existing ones with the provided values
    /// The button is positioned on the right
    /// </summary>
    /// <param name="content">The text for the button</param>
    /// <param name="width">The width for the button</param>
    /// <param name="click">The method to call when the button is clicked</param>
    /// <returns>The button</returns>
    public Button AddColumnButton(string content, double? width, RoutedEventHandler click)
    {
        // Each call appends a new Auto column, so buttons appear left to right in call order after
        // the text.
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

        var result = ControlFactory.CreateTextButton(content, width, 24.0, new Thickness(10, 5, 5, 5), new Thickness(5, 0, 5, 0), HorizontalAlignment.Right, VerticalAlignment.Center, click);

        // Placed in the column just added, on row 0 beside the title.
        WpfUtil.AddToGrid(result, grid, grid.ColumnDefinitions.Count - 1, 0, 1, 1);

        return result;
    }

    /// <summary>
    /// Adds an image button in a new column after the existing ones with the provided values
    /// </summary>
    /// <param name="image">The images for the image button</param>
    /// <param name="toolTip">The tooltip for the image button</param>
    /// <param name="width">The width for the image button</param>
    /// <param name="height">The height for the image button</param>
    /// <param name="margin">The margin for the image button</param>
    /// <param name="marginWithin">The padding for the image inside the image button</param>
    /// <param name="click">The method to call when the button is clicked</param>
    /// <param name="showText">Whether to also show a text inside the element</param>
    /// <returns>The image button</returns>
    public ImageButton AddImageButton(ImageSource? image, string toolTip, double? width, double? height, Thickness? margin, Thickness? marginWithin, RoutedEventHandler click, bool showText)
    {
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

        // A null margin falls back to 5 on every side.
        margin ??= new Thickness(5);

        // The image is fixed at 16 by 16 inside the button whatever width and height are given; a
        // caption is shown only when showText is true.
        var result = ControlFactory.CreateImageButton(image, toolTip, width, height, 16, 16, margin, marginWithin, null, true, HorizontalAlignment.Right, VerticalAlignment.Center, showText ? ResourceStrings.ResolveString(548643164) : null, null, click);

        WpfUtil.AddToGrid(result, grid, grid.ColumnDefinitions.Count - 1, 0, 1, 1);

        return result;
    }

    /// <summary>
    /// Adds a copy image button to the right with the provided values
    /// </summary>
    /// <param name="margin">The margin for the image button</param>
    /// <param name="showText">Whether to also show a text inside the element</param>
    public void AddCopyButton(Thickness? margin, bool showText)
    {
        // The button is 24 by 24 with no inner padding and uses the shared column-append logic.
        AddImageButton(ResourceLoader.GetImage(ResourceStrings.ResolveString(548577185)), ResourceStrings.ResolveString(548664008), 24, 24, margin, new Thickness(0), (sender, e) =>
        {
            // Reads Text when clicked, so it copies the current title; inlines added through
            // GetInlines are not included.
            ClipboardHelper.Copy(Text, this);
        }, showText);
    }

    /// <summary>
    /// Denotes whether the set title text is null or empty
    /// </summary>
    /// <returns>Whether the title is null or empty</returns>
    public bool HasText()
    {
        // Checks the inner TextBlock rather than Text, so it reflects whatever the TextBlock
        // currently shows.
        return !string.IsNullOrEmpty(text.Text);
    }
}
