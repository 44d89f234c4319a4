using System.Collections.ObjectModel;
using System.Windows;

namespace Morph.Controls.ListViewControl
{
	/// <summary>
	/// Maintains a collection of ListViewColumn objects.
	/// </summary>
	internal class ListViewColumnCollection
		: Collection<ListViewColumn>
	{
		/// <summary>
		/// Adds an new object to the collection. This method
		/// assumes that the alignment of the column is not important.
		/// </summary>
		/// <param name="name">The column name</param>
		/// <param name="propertyName">The property to bind to</param>
		/// <param name="width">The width of the column</param>
		public void Add(
			string name,
			string propertyName,
			int width = ListViewColumn.DefaultWidth)
		{
			// The width is taken as an int, so fractional widths need the ListViewColumn
			// constructors.
			Add(new ListViewColumn(name, propertyName, width));
		}
	}
}
