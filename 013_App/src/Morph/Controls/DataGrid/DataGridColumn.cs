/*
 * Holds one data grid column's layout and look: its logical width, a width scaled for display,
 * sort and highlight state, and lazily built frozen brushes and pen. Colours that are not set fall
 * back to the owning grid's alternate row colour, so DataGrid must be set before a brush or pen is
 * read without an explicit colour. Setting a colour clears the cached objects built from it, so
 * the next read rebuilds them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.DataGrid;

/// <summary>
/// that keeps state of the column: name, data source, column type and so on
/// </summary>
internal class DataGridColumn
{
	public const int DefaultWidth = 80;

	public const int SortIndicatorWidth = 20;

	public const int MinWidth = 25;

	public const int MaxWidth = 1000;

	public const int SortIndicatorMargin = 4;

	/// <summary>
	/// Lazy geometries are parsed once and shared by all columns.
	/// </summary>
	public static Lazy<Geometry> ArrowUpGeometry = new(() => Geometry.Parse("M0,7 4,7 4,0 8,0 8,7 12,7 6,14"));

	public static Lazy<Geometry> ArrowDownGeometry = new(() => Geometry.Parse("M0,7 4,7 4,14 8,14 8,7 12,7 6,0"));

	public static Lazy<Geometry> CornerIndicatorGeometry { get; } =
		new(() => Geometry.Parse("M0 0 L0 16 L16 16 Z"));

	public string Name { get; set; } = string.Empty;

	public GridHostControl DataGrid { get; set; }

	public SortIndicator SortIndicatorType { get; set; }

	public HighlightKind HighlightType { get; set; }

	public bool HasCornerIndicator { get; set; }

	public object Tag { get; set; }

	private int _width = DefaultWidth;

	/// <summary>
	/// Always (int)(Width * WidthAdjustmentRatio), truncated: Width 81 at ratio 0.9 gives 72.9,
	/// shown as 72.
	/// </summary>
	public int DisplayWidth { get; private set; } = DefaultWidth;

	public int Width
	{
		get
		{
			return _width;
		}
		set
		{
			_width = value;
			DisplayWidth = (int)(_width * _widthAdjustmentRatio);
		}
	}

	private double _widthAdjustmentRatio = 1;

	public double WidthAdjustmentRatio
	{
		get { return _widthAdjustmentRatio; }
		set
		{
			_widthAdjustmentRatio = value;
			DisplayWidth = (int)(_width * _widthAdjustmentRatio);
		}
	}

	private Color? _sortIndicatorColor;
	public Color? SortIndicatorColor
	{
		get { return _sortIndicatorColor ?? DataGrid.GetAlternateRowColor(); }
		set
		{
			_sortIndicatorColor = value;
			_sortIndicatorBrush = null;
		}
	}

	private Brush _sortIndicatorBrush;
	/// <summary>
	/// Built once from SortIndicatorColor and frozen; setting SortIndicatorColor resets it to be
	/// rebuilt on the next read.
	/// </summary>
	public Brush SortIndicatorBrush
	{
		get
		{
			if (_sortIndicatorBrush == null)
			{
				_sortIndicatorBrush = new SolidColorBrush(SortIndicatorColor.Value);
				_sortIndicatorBrush.Freeze();
			}
			return _sortIndicatorBrush;
		}
	}

	private Color? _highlightColor;
	public Color? HighlightColor
	{
		get { return _highlightColor ?? DataGrid.GetAlternateRowColor(); }
		set
		{
			_highlightColor = value;
			_highlightBrush = null;
			_highlightPen = null;
		}
	}

	private Brush _highlightBrush;
	public Brush HighlightBrush
	{
		get
		{
			if (_highlightBrush == null)
			{
				_highlightBrush = new SolidColorBrush(HighlightColor.Value);
				_highlightBrush.Freeze();
			}
			return _highlightBrush;
		}
	}

	private Pen _highlightPen;
	/// <summary>
	/// Cached together with HighlightBrush; the dash style depends on HighlightType at build time,
	/// so changing HighlightType alone does not restyle an existing pen until HighlightColor is set
	/// again.
	/// </summary>
	public Pen HighlightPen
	{
		get
		{
			if (_highlightPen == null)
			{
				_highlightPen = new Pen(HighlightBrush, 2)
				{
					DashCap = PenLineCap.Flat
				};
				if (HighlightType == HighlightKind.Inactive)
				{
					// Dash and gap of one pen width each give a dotted line for inactive
					// highlights.
					_highlightPen.DashStyle = new DashStyle(new ReadOnlyArrayWrapper<double>(new double[] { 1, 1 }), 0);
				}
				_highlightPen.Freeze();
			}
			return _highlightPen;
		}
	}

	public DataGridColumn() { }

	public DataGridColumn(string name)
	{
		Name = name;
	}

	public DataGridColumn(string name, int width)
	{
		Name = name;
		// Goes through the Width setter so DisplayWidth is computed with the current ratio of 1.
		Width = width;
	}
}
