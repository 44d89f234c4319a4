/*
 * Column list with an extra Add overload that builds the column from a name, a property name and a
 * width, which defaults to 80.
 */
using System.Collections.ObjectModel;

namespace Morph.Controls.ListViewControl
{
	class ListViewColumnCollection : Collection<ListViewColumn>
	{
		public void Add(string name, string propertyName, int width = ListViewColumn.DefaultWidth)
		{
			Add(new ListViewColumn(name, propertyName, width));
		}
	}
}
