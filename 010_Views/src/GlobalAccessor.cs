/*
 * Static shortcuts into the process-wide Global object for the explorer configuration, its
 * recent-items list and the main window; Warmup does nothing.
 */
using Morph;
using Morph.Configuration.Explorer;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


static class GlobalAccessor
{
    public static RecentList GetRecentItems()
    {
        return Global.Configuration.ExplorerConfiguration.RecentItems;
    }

    public static ExplorerConfiguration GetConfiguration()
    {
        return Global.Configuration.ExplorerConfiguration;
    }

    public static MainWindow GetMainWindow()
    {
        return Global.MainWindow;
    }

    public static void Warmup()
    {
    }
}
