/*
 * Builds pack-style resource URIs from prefix, separator and suffix strings resolved at run time,
 * and loads images, icons, resource dictionaries and streams through WPF. It also fetches
 * application-level resources and freezes them when possible.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

internal static class ResourceLoader
{
    public static ImageSource GetImage(String name)
    {
        return WpfUtil.UriToImageSource(ResourceStrings.ResolveString(548424579) + name +
                                        ResourceStrings.ResolveString(548424542));
    }

    public static ImageSource GetImageVariant(String name)
    {
        return WpfUtil.UriToImageSource(ResourceStrings.ResolveString(548424531) + name +
                                        ResourceStrings.ResolveString(548424565));
    }

    /// <summary>
    /// A folder that is present gets the separator prepended if it lacks it; an empty folder adds
    /// nothing before the separator and name.
    /// </summary>
    public static System.Drawing.Icon LoadIcon(String name, String folder)
    {
        if (!String.IsNullOrEmpty(folder))
        {
            folder = StringUtil.PrependIfNotStartsWith(folder, ResourceStrings.ResolveString(548612952));
        }
        String uri = $"{ResourceStrings.ResolveString(548571663)}{folder}" +
                     $"{ResourceStrings.ResolveString(548612952)}{name}{ResourceStrings.ResolveString(548424565)}";
        using (Stream stream = Application.GetResourceStream(new Uri(uri)).Stream)
        {
            return new System.Drawing.Icon(stream);
        }
    }

    public static ResourceDictionary LoadResourceDictionary(String name, String folder)
    {
        if (!String.IsNullOrEmpty(folder))
        {
            folder = StringUtil.PrependIfNotStartsWith(folder, ResourceStrings.ResolveString(548612952));
        }
        ResourceDictionary dictionary = new ResourceDictionary();
        String uri = $"{ResourceStrings.ResolveString(548571663)}{folder}" +
                     $"{ResourceStrings.ResolveString(548612952)}{name}{ResourceStrings.ResolveString(548424554)}";
        // Setting Source loads the dictionary immediately, so a bad URI fails here.
        dictionary.Source = new Uri(uri);
        return dictionary;
    }

    public static T FindResource<T>(String key)
    {
        T resource = (T)Application.Current.FindResource(key);
        // Freezing makes the resource read-only for every user of this shared application
        // resource. A frozen Freezable can also be used across threads.
        if (resource is Freezable freezable && freezable.CanFreeze)
        {
            freezable.Freeze();
        }
        return resource;
    }

    /// <summary>
    /// The caller owns the returned stream and must dispose it.
    /// </summary>
    public static Stream OpenResourceStream(String path)
    {
        return Application.GetResourceStream(new Uri(ResourceStrings.ResolveString(548571663) + path)).Stream;
    }
}
