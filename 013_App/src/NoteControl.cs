/*
 * A note banner. A grid holds a dark-blue strip beside two auto-sized rows, with the note text
 * above a hyperlink label that starts hidden. The grid is wrapped in a border drawn with the note
 * brushes. A separate tool tip, limited to a width of 600, holds its own text block. The Note
 * dependency property holds the text and calls OnNoteChanged whenever it changes.
 */
using App.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed partial class NoteControl
    : UserControl
{
    private readonly TextBlock _textBlockNote;
    private readonly ToolTip _toolTip;
    private readonly TextBlock _toolTipTextBlock;
    private readonly HyperlinkLabel _linkLabel;
    private int _linkIndex;
    private Link _link;
    private string _note = string.Empty;

    public NoteControl()
    {
        var grid = new Grid();

        // The first column is a fixed 6 wide, and the second takes the rest of the width.
        WpfUtil.AddGridColumns(grid, new GridLength(6), new GridLength(1, GridUnitType.Star));
        WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto);

        var rectangle = new Rectangle();
        // FindResource throws if this resource key is not found in the application resources.
        rectangle.Fill = (Brush)Application.Current.FindResource("Shell.Brushes.DarkBlue.Background.Static");
        WpfUtil.AddToGrid(rectangle, grid, 0, 0, 1, 2);

        _textBlockNote = ControlFactory.CreateTextBlock(null, new Thickness(10, 5, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
        // The note text is capped at a height of 60, so longer notes do not grow the control
        // beyond that.
        _textBlockNote.MaxHeight = 60;
        WpfUtil.AddToGrid(_textBlockNote, grid, 1, 0, 1, 1);

        _linkLabel = ControlFactory.CreateHyperlinkLabel(string.Empty, new Thickness(10, 5, 5, 5), LinkLabel_Click, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, true, null);
        // The link label is hidden at construction.
        WpfUtil.SetVisibility(false, new UIElement[] { _linkLabel });
        WpfUtil.AddToGrid(_linkLabel, grid, 1, 1, 1, 1);

        var border = ControlFactory.CreateBorder(grid, "Shell.Brushes.Note.Background", "Shell.Brushes.Note.BorderBrush", new Thickness(0), null, null, null);
        Content = border;

        _toolTipTextBlock = ControlFactory.CreateTextBlock(null, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        var toolTip = new ToolTip();
        toolTip.MaxWidth = 600;
        toolTip.Content = _toolTipTextBlock;
        _toolTip = toolTip;
    }

    /// <summary>
    /// The property binds two-way by default, so a binding writes back without naming the mode. Its
    /// default value is null, and OnNoteChanged runs on each change.
    /// </summary>
    public static readonly DependencyProperty NoteProperty = DependencyProperty.Register(
        nameof(Note),
        typeof(string),
        typeof(NoteControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNoteChanged));

    public string Note
    {
        get => (string)GetValue(NoteProperty);
        set => SetValue(NoteProperty, value);
    }
}
