/*
 * Builds a scrolling, bordered list of a transformation's errors, with one grid row per error. The
 * constructor sets up the empty outer grid once, and each ShowErrors call empties and refills it.
 * Every row gets a nested three-column grid holding an icon, the wrapped message and a copy
 * button. Each button carries its Error in Tag, and the shared click handler reads it to put the
 * message on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Editors
{
  /// <summary>
  /// Lists the errors of a transformation, each with a button that copies the message to the clipboard.
  /// </summary>
  internal sealed class ErrorListView : UserControl
  {
    public ErrorListView()
    {
      Border errorGridBorder = new Border
                               {
                                 Background = (Brush)FindResource("GridHoverBackgroundBrush"),
                                 BorderBrush = (Brush)FindResource("SeparatorBorderBrush"),
                                 BorderThickness = new Thickness(1)
                               };

      // Kept in a field so that ShowErrors can rebuild its rows on later calls.
      _errorGrid = new Grid();

      errorGridBorder.Child = _errorGrid;

      ScrollHost scrollViewer = new ScrollHost
                                  {
                                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                    CanContentScroll = true,
                                    Focusable = false,
                                    Content = errorGridBorder
                                  };

      Content = scrollViewer;
    }

    public void ShowErrors( TransformationBase transformation )
    {
      // Both children and row definitions are cleared, so repeated calls replace rows instead of
      // adding to them. With no errors the grid is left empty.
      _errorGrid.Children.Clear();
      _errorGrid.RowDefinitions.Clear();

      Error[] errors = transformation.GetErrors();

      if ( CollectionUtil.IsListNullOrEmpty( errors ) )
      {
        return;
      }

      for ( int i = 0; errors.Length > i; i++ )
      {
        Error error = errors[ i ];

        // One auto-height row is added per error, and the nested grid goes into column 0 of the
        // row just added; for example, the third error lands in row 2.
        _errorGrid.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );

        Grid rowGrid = new Grid { Margin = new Thickness( 3 ) };

        rowGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );
        // The star column gives the message all the width the icon and button leave over, so long
        // text wraps instead of pushing the button out.
        rowGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
        rowGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );

        WpfUtil.AddToGrid( rowGrid, _errorGrid, 0, _errorGrid.RowDefinitions.Count - 1, 1, 1 );

        // A row whose error equals the first one gets a top margin of 5 and the others 10, which
        // spaces the rows apart. The icon, text and button all take their top offset from this
        // value.
        double verticalImageMargin = error == errors[ 0 ] ? 5 : 10;

        WpfUtil.AddToGrid( new Image
                           {
                             Source = AppActions.GetErrorImage(),
                             Width = 16,
                             Height = 16,
                             Margin = new Thickness( 7, verticalImageMargin, 5, 5 ),
                             VerticalAlignment = VerticalAlignment.Top
                           },
                           rowGrid, 0, 0, 1, 1 );

        // MaxHeight 45 caps a long message to a few lines, and the ellipsis marks where the text
        // is cut off.
        WpfUtil.AddToGrid( new TextBlock
                           {
                             TextWrapping = TextWrapping.Wrap,
                             TextTrimming = TextTrimming.CharacterEllipsis,
                             Margin = new Thickness( 5, verticalImageMargin, 5, 5 ),
                             MaxHeight = 45,
                             Text = error.Message,
                             VerticalAlignment = VerticalAlignment.Top
                           },
                           rowGrid, 1, 0, 1, 1 );

        // The button's top margin is 4 less than the row margin, which gives 1 for the first row
        // and 6 for the rest.
        ImageButton copyImageButton = new ImageButton
                                        {
                                          Image = AppActions.GetImage( ResourceStrings.Get( -272489902 ) ),
                                          Width = 24,
                                          Height = 24,
                                          ImageWidth = 16,
                                          ImageHeight = 16,
                                          Padding = new Thickness(0),
                                          Margin = new Thickness(0, verticalImageMargin - 4, 0, 0),
                                          VerticalAlignment = VerticalAlignment.Top,
                                          ToolTip = "Kopieer foutmelding naar klembord...",
                                          Tag = error
                                        };

        copyImageButton.Click += this.copyImageButton_Click;

        WpfUtil.AddToGrid( copyImageButton, rowGrid, 2, 0, 1, 1 );
      }
    }


    private void copyImageButton_Click( object sender, RoutedEventArgs e )
    {
      // The button's Tag, set in ShowErrors, carries the error whose message is copied.
      Error error = (Error)((ImageButton)sender).Tag;

      ConversionHelper.SetClipboardText( error.Message );
    }


    #region Fields

    private Grid _errorGrid;

    #endregion
  }
}
