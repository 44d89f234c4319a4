/*
 * Copies column widths by position between a list view and a stored integer list; reading applies
 * the stored widths to the columns, and saving replaces the list with the current widths.
 */
using Morph.Configuration;
using Morph.CSContracts.Util;

namespace Morph.Controls.ListViewControl
{
	static class ListViewConfigurationUtil
	{
		public static void ReadListViewColumnWidths(ListViewControl listView, IntListConfiguration config)
		{
			if (CollectionUtil.IsListNullOrEmpty(config.Values))
			{
				return;
			}

			for (int i = 0; i <= config.Values.Count - 1; i++)
			{
				// Stored values beyond the column count are ignored, so 5 values and 3 columns set
				// only the first 3.
				if (i > listView.Columns.Count - 1)
				{
					break;
				}

				// A stored width of zero or less falls back to 100.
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

		public static void SaveListViewColumnWidths(ListViewControl listView, IntListConfiguration config)
		{
			// With no columns, the stored list is left as it is rather than cleared.
			if (listView.Columns.Count == 0)
			{
				return;
			}

			config.Values.Clear();

			for (int i = 0; i <= listView.Columns.Count - 1; i++)
			{
				// The cast drops any fraction, so a width of 120.7 is saved as 120.
				config.Values.Add((int)listView.Columns[i].Width);
			}
		}
	}
}
