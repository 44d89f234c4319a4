/*
 * Legend entry for a chart series: a colour swatch, a style icon with a small overlaid marker, and
 * the series text, built once in the constructor. SetSeries stores the series and redraws at once,
 * and RefreshView copies colour, style icon, text and the missing marker from it, or clears them
 * all when the series is null. Later changes inside the same series show only after RefreshView is
 * called again.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using Morph.CSContracts.Charting;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.Mappers;
using Views;

internal sealed class SeriesLegendItem : DragInitiatingButton
{
	private readonly Rectangle m_SelectionRectangle;
	private readonly Image m_ImageType;
	private readonly Image m_ImageMissing;
	private readonly EllipsisTextBlock m_TextBlock;
	public SeriesLegendItem()
	{
		Template = (ControlTemplate) FindResource("AvalonDockTabItemStyle");
		FocusVisualStyle = (Style)FindResource("RectangleButtonNoKeyboardFocusVisualStyle");
		HorizontalContentAlignment = HorizontalAlignment.Left;

		// Create actual content
		var gridCharactertisitcs = new Grid {Margin = new Thickness(5)};
		Content = gridCharactertisitcs;

		// Two rows (auto, star) and three columns: swatch, icon, then text taking the remaining
		// width.
		WpfUtil.AddGridRows(gridCharactertisitcs, GridLength.Auto, new GridLength(1, GridUnitType.Star));
		WpfUtil.AddGridColumns(gridCharactertisitcs, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

		// 16 by 16 rounded swatch whose fill RefreshView sets to the series colour.
		m_SelectionRectangle = new Rectangle
		{
			Width = 16,
			Height = 16,
			StrokeThickness = 1,
			Stroke = (Brush) FindResource("SolidColorBrushBlack"),
			RadiusX = 2,
			RadiusY = 2,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(5, 5, 10, 5)
		};
		WpfUtil.AddToGrid(m_SelectionRectangle, gridCharactertisitcs, 0, 0, 1, 1);

		m_ImageType = ControlFactory.CreateImage(null, 24, 24, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
		WpfUtil.AddToGrid(m_ImageType, gridCharactertisitcs, 1, 0, 1, 1);

		// Shares column 1 with the type icon; the top margin of 11 shifts this 16-pixel image down
		// over the 24-pixel icon.
		m_ImageMissing = ControlFactory.CreateImage(ResourceLoader.GetImage("ImageNew"), 16, 16, new Thickness(0, 11, 0, 0),
			HorizontalAlignment.Left, VerticalAlignment.Center, null);
		WpfUtil.AddToGrid(m_ImageMissing, gridCharactertisitcs, 1, 0, 1, 1);

		m_TextBlock = ControlFactory.CreateTextLabel(string.Empty, new Thickness(10, 5, 5, 5),
			HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
		WpfUtil.AddToGrid(m_TextBlock, gridCharactertisitcs, 2, 0, 1, 1);
	}

	public void RefreshView()
	{
		if (m_Series != null)
		{
			// The series colour is converted to a WPF colour and wrapped in a new brush on each
			// refresh.
			m_SelectionRectangle.Fill = new SolidColorBrush(WpfColorMapper.ToWindowsColor(m_Series.Color));
			m_ImageType.Source = ChartHelpers.GetStyleIcon(m_Series.Style);
			m_TextBlock.Text = m_Series.ToString();
			// Visibility of the marker follows the series and is hidden when the series is cleared.
			WpfUtil.SetVisibility(m_Series.IsMissing, m_ImageMissing);
		}
		else
		{
			m_SelectionRectangle.Fill = null;
			m_ImageType.Source = null;
			m_TextBlock.Text = string.Empty;
			WpfUtil.SetVisibility(false, m_ImageMissing);
		}
	}


	private Series m_Series;
	public Series GetSeries()
	{
		return m_Series;
	}

	public void SetSeries(Series value)
	{
		m_Series = value;
		RefreshView();
	}
}
