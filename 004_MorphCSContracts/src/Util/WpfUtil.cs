/*
 * Helpers that lazily walk a WPF logical or visual tree depth-first and yield every descendant of
 * a requested type, each parent before its own descendants.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Morph.CSContracts.Util
{
    public class WpfUtil
    {
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Get immediate child(ren)
            if (depObj is object)
                foreach (object child in LogicalTreeHelper.GetChildren(depObj))
                {
                    // Logical children can be plain objects such as text, so the type test and the
                    // DependencyObject test before recursing are kept separate.
                    if (child is T)
                        yield return (T)child;
                    if (child is DependencyObject)
                        foreach (T childOfChild in FindLogicalChildren<T>((DependencyObject)child))
                            yield return childOfChild;
                }
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Get immediate child(ren)
            if (depObj is object)
                for (int i = 0, loopTo = VisualTreeHelper.GetChildrenCount(depObj) - 1; i <= loopTo; i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is object && child is T)
                        yield return (T)(object)child;
                    // Recursion runs for every child whether or not it matched, so matches nested
                    // inside a match are also returned; a null depObj yields nothing.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
        }
    }
}
