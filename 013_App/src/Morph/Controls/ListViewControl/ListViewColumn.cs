/*
 * Holds the settings for one list view column: its header name, the item property it shows, its
 * width, text brush, alignment and an optional sort direction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Morph.Controls.ListViewControl
{
	class ListViewColumn
	{
		public const int DefaultWidth = 80;
		public const int MinWidth = 25;
		public const int MaxWidth = 1000;

		public string Name { get; set; } = string.Empty;
		public string PropertyName { get; set; } = string.Empty;
		public double Width { get; set; }
		public Brush TextBrush { get; set; }
		public TextAlignment Alignment { get; set; }
		public ListSortDirection? SortDirection { get; set; }

		public ListViewColumn()
		{
			Width = DefaultWidth;
		}

		public ListViewColumn(string name, string propertyName)
		{
			Name = name;
			PropertyName = propertyName;
		}
		
		public ListViewColumn(string name, string propertyName, double width)
		{
			Name = name;
			PropertyName = propertyName;
			// The width is stored exactly as given, with no clamping to MinWidth or MaxWidth here.
			Width = width;
		}
	}
}
