using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App
{
  /// <summary>
  /// A message board to send a message to the user. This is just the bare bones of what a
  /// message display needs to display a message to the user: an icon next to a text block.
  /// </summary>
  internal class MessageDisplay : UserControl
  {
    private TextBlock _textBlock;
    private Grid _grid;

    /// <summary>
    /// The border whose <see cref="Border.Child"/> is <see cref="_grid"/>
    /// </summary>
    protected Border frame;

    /// <summary>
    /// The grid has icon and text in a single row; the icon column sizes to the image and the text
    /// takes the remaining width.
    /// </summary>
    public MessageDisplay()
    {
      frame = new System.Windows.Controls.Border();

      _grid = new System.Windows.Controls.Grid();
      _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

      _textBlock = new System.Windows.Controls.TextBlock
      {
        TextWrapping = System.Windows.TextWrapping.Wrap,
        Margin = new System.Windows.Thickness(5, 0, 0, 0),
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
      };

      _image = new System.Windows.Controls.Image
      {
        Width = 16,
        Height = 16
      };
      // The image field is assigned before use here even though it is declared at the end of the
      // class.
      Morph.CSContracts.Util.WpfUtil.AddToGrid(_image, _grid, 0, 0, 1, 1);
      Morph.CSContracts.Util.WpfUtil.AddToGrid(_textBlock, _grid, 1, 0, 1, 1);

      // Derived classes style the frame; it always wraps the grid, so border settings apply around
      // both icon and text.
      frame.Child = _grid;
      Content = frame;
    }

    public string Message
    {
      get
      {
        return _textBlock.Text;
      }
      set
      {
        _textBlock.Text = value;
      }
    }

    public ImageSource Image
    {
      get
      {
        return _image.Source;
      }
      set
      {
        _image.Source = value;
      }
    }
    /// <summary>
    /// Width only affects the icon, and its column is Auto so the text column shrinks or grows to
    /// match.
    /// </summary>
    public double ImageWidth
    {
      get
      {
        return _image.Width;
      }
      set
      {
        _image.Width = value;
      }
    }
    /// <summary>
    /// Pairs with ImageWidth; the default is 16 for both, so the icon is square until either is
    /// changed.
    /// </summary>
    public double IconHeight
    {
      get
      {
        return _image.Height;
      }
      set
      {
        _image.Height = value;
      }
    }
    /// <summary>
    /// Aligns the grid inside the frame; with Stretch the text column fills the frame, otherwise
    /// the grid sizes to its content.
    /// </summary>
    public HorizontalAlignment LayoutAlignment
    {
      get
      {
        return _grid.HorizontalAlignment;
      }
      set
      {
        _grid.HorizontalAlignment = value;
      }
    }

    private System.Windows.Controls.Image _image;
  }
}
