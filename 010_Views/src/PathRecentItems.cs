/*
 * Recent-items list for file paths. It keeps an entry if the path is a UNC path, lies on a network
 * drive, or names an existing file, and it also keeps the entry if any of these checks throws.
 */
using Morph;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ZP = Morph.Configuration.Explorer.ExplorerConfiguration;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
using System.IO;

sealed class PathRecentItems : RecentItemsManager
{
    public PathRecentItems(object sender, string menuItemId, ItemCollection itemCollection = null, int maxItems = 10) : base(sender, menuItemId, itemCollection, maxItems) { }

    protected override bool ValidateItem(string path)
    {
        return IsValidPath(path);
    }

    public static bool IsValidPath(string path)
    {
        try
        {
            return FileSystemUtil.PathIsUNC(path)
                || FileSystemUtil.GetDriveType(path) == DriveType.Network
                || File.Exists(path);
        }
        catch
        {
            return true;
        }
    }
}
