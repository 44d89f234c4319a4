using System.Windows.Controls;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// Keeps the column widths of a grid view list (the main window job list) in the configuration, the way
    /// 007 ListViewConfigurationUtil keeps those of a ListViewControl.
    /// </summary>
    internal static class ColumnStore
    {
        public static void RestoreColumnWidths(ListView listView, IntListConfiguration config)
        {
            if (listView.View is not GridView view || CollectionUtil.IsListNullOrEmpty(config.Values))
                return;
            for (int i = 0; i < config.Values.Count && i < view.Columns.Count; i++)
                view.Columns[i].Width = config.Values[i] <= 0 ? 100 : config.Values[i];
        }

        public static void SaveColumnWidths(ListView listView, IntListConfiguration config)
        {
            if (listView.View is not GridView view || view.Columns.Count == 0)
                return;
            config.Values.Clear();
            foreach (GridViewColumn column in view.Columns)
                config.Values.Add((int)column.ActualWidth);
        }
    }
}
