/*
 * Keeps a static, name-sorted list of icons that the static constructor fills once. It fills the
 * list by scanning this assembly's embedded resource sets, plus one separate default icon.
 * FindIcon searches that list without regard to case and falls back to the default icon, and
 * FindImage returns just its image. Action images, named images and the default image are loaded
 * directly through ResourceLoader by resource path rather than from the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;

/// <summary>
/// Icons loaded from the embedded resources of the executing assembly.
/// </summary>
internal static class IconLibrary
{
    private static List<ImageListItem> icons;
    private static ImageListItem defaultIcon;

    static IconLibrary()
    {
        icons = new List<ImageListItem>();
        // Runs once, on first use of the class; the list must already exist because LoadIcons
        // clears and fills it.
        Initialize();
    }

    public static List<ImageListItem> GetIcons()
    {
        return icons;
    }

    private static void SetIcons(List<ImageListItem> value)
    {
        icons = value;
    }

    public static ImageListItem GetDefaultIcon()
    {
        return defaultIcon;
    }

    private static void SetDefaultIcon(ImageListItem value)
    {
        defaultIcon = value;
    }

    private static void Initialize()
    {
        LoadIcons();
        // The list is replaced by a new sorted copy, so a reference taken earlier from GetIcons no
        // longer reflects the current list.
        SetIcons(GetIcons().OrderBy(icon => icon.Name).ToList());
        SetDefaultIcon(new ImageListItem(ResourceStrings.ResolveString(548657112), ResourceLoader.GetImage(ResourceStrings.ResolveString(548657098))));
    }

    private static void LoadIcons()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        GetIcons().Clear();
        foreach (string resourceName in assembly.GetManifestResourceNames())
        {
            if (StringUtil.StringEndsWithCaseInsensitive(resourceName, ResourceStrings.ResolveString(548657134)))
            {
                // Resource sets whose location is exactly ContainedInAnotherAssembly are not
                // opened.
                if (assembly.GetManifestResourceInfo(resourceName).ResourceLocation != ResourceLocation.ContainedInAnotherAssembly)
                {
                    using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(resourceName)))
                    {
                        foreach (DictionaryEntry entry in reader)
                        {
                            string key = entry.Key.ToString();
                            // Entries that are not streams, such as string entries, are skipped.
                            Stream stream = entry.Value as Stream;
                            if (stream != null && StringUtil.StringStartsWithCaseInsensitive(key, ResourceStrings.ResolveString(548657051)))
                            {
                                // OnLoad decodes the whole image now, so the bitmap stays valid
                                // after the reader is disposed. The key's folder and extension are
                                // stripped, so "img/save.png" becomes "save".
                                GetIcons().Add(new ImageListItem(Path.GetFileNameWithoutExtension(key), BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad)));
                            }
                        }
                    }
                }
                // Sorts after each matching resource set, so the list is in name order even before
                // Initialize sorts it again.
                SetIcons(GetIcons().OrderBy(icon => icon.Name).ToList());
            }
        }
    }

    public static ImageListItem FindIcon(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // SingleOrDefault throws InvalidOperationException if two icons share a name ignoring
            // case. An unknown non-empty name gets the default icon, while a null or empty name
            // returns null.
            return GetIcons().SingleOrDefault(icon => StringUtil.AreStringsEqualCaseInsensitive(icon.Name, name)) ?? GetDefaultIcon();
        }
        return null;
    }

    public static ImageSource FindImage(string name)
    {
        // Null propagates here when FindIcon returns null for a null or empty name.
        return FindIcon(name)?.Image;
    }

    public static ImageSource GetActionImage(CatalogItemCommandActionType actionType)
    {
        switch (actionType)
        {
            case CatalogItemCommandActionType.RunWorkflow:
                return GetImageByName(ResourceStrings.ResolveString(548649332));
            case CatalogItemCommandActionType.RetrieveFile:
                return GetImageByName(ResourceStrings.ResolveString(548657087));
            case CatalogItemCommandActionType.OpenWebLink:
                return GetImageByName(ResourceStrings.ResolveString(548657076));
            default:
                // Any action type without an image mapping yields null.
                return null;
        }
    }

    public static ImageSource GetImageByName(string name)
    {
        // The given name is appended to a fixed resource path prefix.
        return ResourceLoader.GetImage(ResourceStrings.ResolveString(548656986) + name);
    }

    public static ImageSource GetDefaultImage()
    {
        return ResourceLoader.GetImage(ResourceStrings.ResolveString(548656962));
    }
}
