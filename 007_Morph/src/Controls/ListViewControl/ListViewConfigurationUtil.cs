using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph.Controls.ListViewControl
{
	/// <summary>
	/// Provides helper methods for capturing and restoring some characteristics
	/// of ListViewControl from/to a configuration file.
	/// </summary>
	internal static class ListViewConfigurationUtil
	{
		/// <summary>
		/// Reads the column widths from a configuration file.
		/// </summary>
		public static void ReadListViewColumnWidths(
			ListViewControl listView,
			IntListConfiguration config)
		{
			if (CollectionUtil.IsListNullOrEmpty(config.Values))
				return;

			// Extra saved values beyond the column count are ignored; columns past the saved
			// values keep their width.
			for (int i = 0; i <= config.Values.Count - 1; i++)
			{
				if (i > listView.Columns.Count - 1)
					break;

				// A zero or negative saved width falls back to 100, not DefaultWidth.
				if (config.Values[i] <= 0)
				{
					listView.Columns[i].Width = 100;
				}
				else
				{
					listView.Columns[i].Width = config.Values[i];
				}
			}
		}

		/// <summary>
		/// Saves the column widths to the config file.
		/// </summary>
		public static void SaveListViewColumnWidths(
			ListViewControl listView,
			IntListConfiguration config)
		{
			// With no columns the stored list is left as is instead of being emptied.
			if (listView.Columns.Count == 0)
				return;

			config.Values.Clear();

			for (int i = 0; i <= listView.Columns.Count - 1; i++)
			{
				// Widths are truncated to whole numbers, for example 120.7 is saved as 120.
				config.Values.Add((int)listView.Columns[i].Width);
			}
		}
	}
}
