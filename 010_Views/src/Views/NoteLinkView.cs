/*
 * Shows a note beside an orange bar, with an optional clickable link below it, both inside a
 * bordered grid. Note is a two-way dependency property whose change callback forwards to SetNote.
 * SetNote lays the text out according to WrapMode. SetLink fills and shows the link label, and
 * clicking the label opens the stored link's URL.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

#pragma warning disable CA1416

namespace Views;

/// <summary>
/// Shows a note and an optional link.
/// </summary>
internal sealed class NoteLinkView : UserControl
{
  /// <summary>
  /// The item's note to display for the user.
  /// </summary>
  public static readonly DependencyProperty NoteProperty =
    DependencyProperty.Register(nameof(Note), 
      typeof(string), 
      typeof(NoteLinkView),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDependencyPropertyChanged));
 
  /// <summary>
  /// Chooses how SetNote lays out the note: 0 wraps the full text, and any other value shows only
  /// the first line, with the full note in a tooltip.
  /// </summary>
  private int _wrapMode;
  private string _note = string.Empty;

  private readonly TextBlock _noteUi;
  private readonly ToolTip _toolTip;
  private readonly TextBlock _tipUi;
  private readonly LinkTextBlock _inChatLinkLabel;
  /// <summary>
  /// Holds what SetLink last received so OnLaunchLink opens that link; null when there is none.
  /// </summary>
  private Link? _inChatLink;


  public NoteLinkView()
  {
    var grid = new Grid();
    // Column 0 is the 6-pixel bar and column 1 takes the remaining width; row 0 holds the note and
    // row 1 the link label.
    WpfUtil.AddGridColumns(grid, 
      new GridLength(6), // left-hand orange bar width
      new GridLength(1, GridUnitType.Star));
    WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto);

    var rect = new System.Windows.Shapes.Rectangle
    {
      Fill = (System.Windows.Media.Brush)Application.Current.FindResource("Brush.Orange.Secondary")
    };
    // The bar spans both rows, so it runs alongside the link as well as the note.
    rect.AddToGrid(grid, 0, 0, 1, 2);

    _noteUi = ControlFactory.CreateTextBlock(null,
      new Thickness(10, 5, 5, 5),
      HorizontalAlignment.Stretch, VerticalAlignment.Center,
      false, true, false, null, null);
    _noteUi.MaxHeight = 60;
    _noteUi.AddToGrid(grid, 1, 0, 1, 1);

    _inChatLinkLabel = ControlFactory.CreateLinkTextBlock(string.Empty,
      new Thickness(10, 5, 5, 5),
      OnLaunchLink,
      HorizontalAlignment.Left, VerticalAlignment.Center,
      null, null, false, true, null);
    // Starts hidden; only SetLink makes it visible, and only once it has text.
    WpfUtil.SetVisibility(false, _inChatLinkLabel);
    _inChatLinkLabel.AddToGrid(grid, 1, 1, 1, 1);

    // create Border to contain the Grid above
    var border = ControlFactory.CreateBorder(grid, "Brush.Base.Tertiary", "Brush.Gray.L1.Secondary",
      new Thickness(0), null, null, null);

    Content = border;

    _tipUi = ControlFactory.CreateTextBlock(null, null, HorizontalAlignment.Stretch, VerticalAlignment.Center,
      true, false, false, null, null);
    // Built once and reused by SetNote in first-line mode so the full note stays readable on
    // hover.
    _toolTip = new ToolTip { MaxWidth=600, Content = _tipUi};
  }


  public int WrapMode
  {
    get => _wrapMode;
    // Setting this does not redraw the note; the new mode applies from the next SetNote call, so
    // set it before assigning Note.
    set => _wrapMode = value;
  }


  private void OnLaunchLink(object sender, RoutedEventArgs e)
  {
    if (_inChatLink is {})
    {
      ProcessLauncher.OpenTarget(_inChatLink.Url, this);
    }
  }


  public Link? GetLink()
  {
    return _inChatLink;
  }


  public void SetLink(Link? link)
  {
    _inChatLink = link;

    // Label text and URL tooltip are set only for a non-empty URL, with DefaultLabel used when
    // Label is empty; a null link or empty URL clears both.
    if (_inChatLink is { } && !string.IsNullOrEmpty(_inChatLink.Url))
    {
      _inChatLinkLabel.LinkText = string.IsNullOrEmpty(_inChatLink.Label) ? _inChatLink.DefaultLabel : _inChatLink.Label;
      _inChatLinkLabel.ToolTip = _inChatLink.Url;
    }
    else
    {
      _inChatLinkLabel.LinkText = string.Empty;
      _inChatLinkLabel.ToolTip = null;
    }

    // The label is visible exactly when the chosen text is non-empty, so a link whose Label and
    // DefaultLabel are both empty stays hidden.
    WpfUtil.SetVisibility(!string.IsNullOrEmpty(_inChatLinkLabel.LinkText), _inChatLinkLabel);
  }


  public string? GetUrl()
  {
    return _inChatLink?.Url;
  }


  /// <summary>
  /// Runs on every change of Note, including changes through bindings, so the shown text follows
  /// the property.
  /// </summary>
  private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    var ctrl = (NoteLinkView)d;
    ctrl.SetNote((string?)e.NewValue);
  }


  public string Note
  {
    get => (string)GetValue(NoteProperty);
    set => SetValue(NoteProperty, value);
  }


  public void SetNote(string? note)
  {
    _note = note ?? string.Empty;
    if (!string.IsNullOrEmpty(_note))
    {
      // Either fully-wrapping the text or showing only the first line.
      if (_wrapMode==0)
      {
        _noteUi.TextWrapping = TextWrapping.Wrap;
        _noteUi.Text = _note;
      }
      else
      {
        _noteUi.TextWrapping = TextWrapping.NoWrap;
        var notes = _note.Split("\n");
        // For "a\nb" the split gives two parts, so the block shows "a" passed to
        // AppendIfNotEndsWith with "..."; a one-line note is shown unchanged.
        _noteUi.Text = notes.Length==1 ? _note : StringUtil.AppendIfNotEndsWith(notes[0], "...", false);
        _tipUi.Text = _note;
        ToolTip = _toolTip;                  
      }
      WpfUtil.SetVisibility(true, _noteUi);
    }
    else
    {
      // A null or empty note hides the text block and removes the view's tooltip.
      WpfUtil.SetVisibility(false, _noteUi);
      ToolTip = null;
    }
  }
}
