using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Morph.Controls.ListViewControl
{
	/// <summary>
	/// Maintains the meta information of a list view column.
	/// </summary>
	internal class ListViewColumn
	{
		public ListViewColumn()
		{
			Width = DefaultWidth;
		}

		public ListViewColumn(
			string name,
			string propertyName)
			: this()
		{
			Name = name;
			PropertyName = propertyName;
			DisplayPropertyName = propertyName;
		}

		/// <summary>
		/// These overloads do not chain to the parameterless constructor, so only the given values
		/// are set.
		/// </summary>
		public ListViewColumn(
			string name,
			string propertyName,
			double width)
		{
			Name = name;
			PropertyName = propertyName;
			DisplayPropertyName = propertyName;
			Width = width;
		}

		public ListViewColumn(
			string name,
			string propertyName,
			double width,
			TextAlignment alignment)
		{
			Name = name;
			PropertyName = propertyName;
			DisplayPropertyName = propertyName;
			Width = width;
			Alignment = alignment;
		}

		public ListViewColumn(
			string name,
			string propertyName,
			string displayPropertyName,
			double width,
			TextAlignment alignment)
		{
			Name = name;
			PropertyName = propertyName;
			DisplayPropertyName = displayPropertyName;
			Width = width;
			Alignment = alignment;
		}

		/// <summary>
		/// The default width for columns.
		/// </summary>
		public const int DefaultWidth = 80;

		/// <summary>
		/// The minimum width for columns.
		/// </summary>
		public const int MinWidth = 25;

		/// <summary>
		/// The maximum width for columns.
		/// </summary>
		public const int MaxWidth = 1000;

		/// <summary>
		/// Gets or sets the name of the column.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the property of the column, usually only
		/// one column is mapped to one property.
		/// </summary>
		public string PropertyName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the property of the column that is shown by display binding.
		/// </summary>
		public string DisplayPropertyName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the width of the column.
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// Gets or sets the text brush.
		/// </summary>
		public Brush TextBrush { get; set; }

		/// <summary>
		/// Gets or sets the text alignment.
		/// </summary>
		public TextAlignment Alignment { get; set; }

		/// <summary>
		/// Null means the column is not sorted.
		/// </summary>
		public ListSortDirection? SortDirection { get; set; }
	}
}
