using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Util;

/// <summary>
/// Class for handling getting images and icons from the embedded resources.
/// </summary>
internal static class ResourceHelper
{
    /// <summary>
    /// Gets an image source from the embedded resources. The image is assumed to be a .png that has its build action set to Resource.
    /// </summary>
    /// <param name="name">The name of the image without an extension, i.e. Foo for Foo.png.</param>
    /// <returns>The image source (bitmap image).</returns>
    public static ImageSource? GetImageSource(string name)
    {
        // Images are expected under the /Images/ folder of the application assembly. Icons, by
        // contrast, are resolved from the assembly root.
        return WpfUtil.UriToImageSource("pack://application:,,,/Images/" + name + ".png");
    }

    /// <summary>
    /// Gets an icon source from the embedded resources. The icon is assumed to be a .ico that has its build action set to Resource.
    /// </summary>
    /// <param name="name">The name of the icon without an extension, i.e. Foo for Foo.ico.</param>
    /// <returns>The image source (icon image).</returns>
    public static ImageSource? GetIconSource(string name)
    {
        return WpfUtil.UriToImageSource("pack://application:,,,/" + name + ".ico");
    }

    /// <summary>
    /// Gets a drawing icon from a .ico file in the embedded resources.
    /// </summary>
    /// <param name="name">Name of the .ico, without extension, i.e. Foo for Foo.ico.</param>
    /// <param name="path">Path to the icon embedded resource file.</param>
    /// <returns>An icon from the embedded resources.</returns>
    public static Icon GetDrawingIcon(string name, string path = "images")
    {
        if (!string.IsNullOrEmpty(path))
        {
            // A leading slash is ensured, because the pack URI authority ",,," is followed
            // directly by the path. An empty path yields the root.
            path = path.PrependIfNotStartsWith("/");
        }

        // The resource stream is assumed to exist; a missing resource fails here rather than
        // returning null.
        using var stream = Application.GetResourceStream(new Uri($"pack://application:,,,{path}/{name}.ico"))!.Stream;
        return new Icon(stream);
    }

    /// <summary>
    /// Gets a new <see cref="ResourceDictionary"/> instance from the embedded resources.
    /// </summary>
    /// <param name="name">Name of the .xaml resource, without extension, i.e. Foo for Foo.xaml.</param>
    /// <param name="path">Path to the resource dictionary.</param>
    /// <returns>A new <see cref="ResourceDictionary"/> instance.</returns>
    public static ResourceDictionary GetResourceDictionary(string name, string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            path = path.PrependIfNotStartsWith("/");
        }

        return new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,{path}/{name}.xaml")
        };
    }

    /// <summary>
    /// Findes a resource named <paramref name="name"/> in the current application, and if the resource is a <see cref="Freezable"/>, also freezes that resource.
    /// </summary>
    /// <param name="name">The name of the resource to get.</param>
    /// <typeparam name="T">The resource type.</typeparam>
    /// <returns>The resource instance.</returns>
    public static T? FindResource<T>(string name)
    {
        // FindResource throws when the key is missing, so null is returned only for a resource
        // stored as null. A wrong T makes the cast throw.
        var obj = (T?)Application.Current.FindResource(name);

        // Freezing shares the instance across threads and stops further change tracking; later
        // edits to the returned object will throw.
        if (obj is Freezable { CanFreeze: true } freezable)
        {
            freezable.Freeze();
        }
        return obj;
    }
}
