using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// The names under which the editors open the reorder dialog; each is <see cref="Show"/>.
/// </summary>
internal sealed partial class ListReorderDialog<T>
{
    public static bool ShowDialog(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool ShowReorderDialog(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool Reorder(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool ReOrder(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool ReorderItems(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool Sort(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool EditList(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);

    public static bool OpenItemCollectionReorderPopup(IList<T> itemsSource, string keyAttribute, string searchText, string windowTitle, Func<T, ImageSource> imageFunc, Func<T, string> textFunc, Window owner)
        => Show(itemsSource, keyAttribute, searchText, windowTitle, imageFunc, textFunc, owner);
}
