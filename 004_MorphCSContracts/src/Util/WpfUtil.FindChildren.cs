using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections;
using System.Windows.Media.Effects;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The WPF utility class is implemented as part of the Transformation Logic dll, because, at the time of this writing, 
    /// Morph Core did not reference, nor need to reference, any dlls from the WPF User Interface, nor 
    /// did the Morph Documentation tool.
    /// </summary>
    public partial class WpfUtil
    {
        #region Public static methods

        /// <summary>
        /// Depth-first search of the logical tree that yields matching nodes before their
        /// descendants; a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (object rawChild in LogicalTreeHelper.GetChildren(depObj))
                {
                    // The null check is redundant with "is", which is already false for null.
                    if (rawChild != null && rawChild is T)
                    {
                        yield return (T)rawChild;
                    }

                    // Logical children may be plain objects such as strings, so only dependency
                    // objects are searched.
                    if (rawChild is DependencyObject)
                    {
                        foreach (T childOfChild in FindLogicalChildren<T>((DependencyObject)rawChild))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Same search over the visual tree, which usually needs the element to be loaded before it
        /// has children.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
