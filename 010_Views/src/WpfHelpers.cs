using System;
using System.Linq;
using Morph.CSContracts.Util;

public static class WpfHelpers
{
    /// <summary>
    /// Binds an items control of an action editor to a value (its data context) and, for a selector, selects the
    /// item shown as chosenItem. The editors' base class calls it with an object or a number; nothing in the tree
    /// says more about what is bound.
    /// </summary>
    public static void BindItemsControl(System.Windows.Controls.ItemsControl owner, object value, string chosenItem)
    {
        owner.DataContext = value;
        if (owner is System.Windows.Controls.Primitives.Selector selector && chosenItem != null)
        {
            selector.SelectedItem = owner.Items.Cast<object>().FirstOrDefault(item => string.Equals(item?.ToString(), chosenItem, StringComparison.Ordinal));
        }
    }

    public static void BindItemsControl(System.Windows.Controls.ItemsControl owner, int value, string chosenItem)
    {
        BindItemsControl(owner, (object)value, chosenItem);
    }

    public static bool IsDragBeyondThreshold(
        System.Windows.Point dragStart,
        System.Windows.Point currentPosition,
        double? minDragHorizDistance = null,
        double? minDragVertDistance = null)
    {
        // Missing thresholds default to the system drag distances, so callers pass values only to
        // override them.
        if (!minDragHorizDistance.HasValue)
        {
            minDragHorizDistance = System.Windows.SystemParameters.MinimumHorizontalDragDistance;
        }
        if (!minDragVertDistance.HasValue)
        {
            minDragVertDistance = System.Windows.SystemParameters.MinimumVerticalDragDistance;
        }

        // Either axis alone reaching its threshold counts as a drag; the limit is inclusive, so
        // moving exactly the distance qualifies.
        if (
            Math.Abs(currentPosition.X - dragStart.X) >= minDragHorizDistance ||
            Math.Abs(currentPosition.Y - dragStart.Y) >= minDragVertDistance)
        {
            return true;
        }

        return false;
    }

    public static void ReplaceTemplatesExcept<T>(
        System.Windows.FrameworkElement resDictParent,
        string controlTemplateKey,
        string[] nameFilters)
        where T : System.Windows.Controls.Control
    {
        foreach (T control in Morph.Wpf.Common.Utils.WpfUtil.FindVisualChildren<T>(resDictParent))
        {
            if (!nameFilters.Contains(control.Name))
            {
                // FindResource throws if the key is not found from the parent, so the template key
                // must be reachable there.
                control.Template =
                    (System.Windows.Controls.ControlTemplate)
                    resDictParent.FindResource(controlTemplateKey);
            }
        }
    }

    public static void ReplaceTemplatesExceptTypes<T>(
        System.Windows.FrameworkElement resDictParent,
        string controlTemplateKey,
        Type[] typeFilters)
        where T : System.Windows.Controls.Control
    {
        foreach (T control in Morph.Wpf.Common.Utils.WpfUtil.FindVisualChildren<T>(resDictParent))
        {
            // Matches the exact runtime type; subclasses of a filtered type still get the template
            // replaced.
            if (!typeFilters.Contains(control.GetType()))
            {
                control.Template =
                    (System.Windows.Controls.ControlTemplate)
                    resDictParent.FindResource(controlTemplateKey);
            }
        }
    }

    public static void NotifyThatItemControlItemHasChanged(System.Windows.Controls.ItemsControl host, object value, string controlName)
    {
        System.Windows.Controls.Control itemContainer =
            Morph.Wpf.Common.Utils.WpfUtil.FindItemControl(host, value, controlName, true);
        if (itemContainer != null)
        {
            // The method is called by name through reflection, so renaming it on the container
            // silently breaks this notification.
            ReflectionUtil.InvokeInstanceMethod(itemContainer, "NotifyReorderableItemDataHasChanged", null);
        }
    }

    public static void NotifyThatItemControlItemHasChanged(System.Windows.Controls.ItemsControl host, int index, string controlName)
    {
        System.Windows.Controls.Control itemContainer =
            Morph.Wpf.Common.Utils.WpfUtil.FindItemControl(host, index, controlName, false);
        if (itemContainer != null)
        {
            ReflectionUtil.InvokeInstanceMethod(itemContainer, "NotifyReorderableItemDataHasChanged", null);
        }
    }

    public static void ResetScrollPosition(System.Windows.Controls.ItemsControl host)
    {
        // Wrapping the computation in a BeginInvoke is important because the rendering is not complete
        System.Windows.Controls.ScrollViewer sv;
        // Queued at Loaded priority so the scroll viewer exists and has measured its extent before
        // it is read.
        host.Dispatcher.BeginInvoke(
           new Action(() =>
           {
            sv = Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<System.Windows.Controls.ScrollViewer>(host);
            if (sv == null)
            {
                return;
            }

            sv.ScrollToHome();

            // When content now fits, briefly disabling and re-enabling an automatic bar forces
            // layout to drop a bar left over from earlier content.
            if (sv.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Auto
                    &&
                    sv.ExtentHeight <= sv.ViewportHeight)
                {
                    sv.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
                    sv.UpdateLayout();
                    sv.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                }
                if (sv.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Auto
                    &&
                    sv.ExtentWidth <= sv.ViewportWidth)
                {
                    sv.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
                    sv.UpdateLayout();
                    sv.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                }
               }),
               System.Windows.Threading.DispatcherPriority.Loaded,
               new object[] { });
    }

    public static System.Windows.Rect SnapRectToPixels(System.Windows.Rect original)
    {
        // Position lands on a half pixel and size on a whole one, so one-pixel lines fall in the
        // middle of device pixels.
        return new System.Windows.Rect(
                    RoundToHalfPixel(original.X),
                    RoundToHalfPixel(original.Y),
                    Math.Round(original.Width),
                    Math.Round(original.Height)
                );
    }

    public static double OffsetWholeNumber(double value)
    {
        if (!NumberUtil.IsWholeNumber(value))
        {
            return value;
        }
        // Only whole numbers move; 3.0 becomes 3.5, while 3.2 is returned unchanged.
        return value + 0.5;
    }

    public static double RoundToHalfPixel(double value)
    {
        // Math.Abs makes negatives work: -2.5 % 1.0 is -0.5, so -2.5 is kept. Other values become
        // round+0.5, e.g. 2.3 -> 2.5, 2.7 -> 3.5.
        var remainder = Math.Abs(value % 1.0);
        if (remainder != 0.5)
        {
            value = Math.Round(value) + 0.5;
        }
        return value;
    }

    public static T TryParseParseObject<T>(System.Windows.IDataObject data)
    {
        // Any failure, including a wrong cast, returns the type's default instead of throwing, so
        // a drop of the wrong kind is ignored.
        try
        {
            if (!data.GetDataPresent(typeof(T)))
            {
                return default(T);
            }
            else
            {
                return (T)data.GetData(typeof(T));
            }
        }
        catch
        {
            return default(T);
        }
    }

    public static T TryParseParseObject<T>(System.Windows.IDataObject data, string format)
    {
        try
        {
            if (!data.GetDataPresent(format))
            {
                return default(T);
            }
            else
            {
                return (T)data.GetData(format);
            }
        }
        catch
        {
            return default(T);
        }
    }

    /// <summary>
    /// Determine if a color is dark.
    /// </summary>
    /// <param name="color">color to test.</param>
    /// <returns>True if color is dark.</returns>
    public static bool IsDarkColor(System.Windows.Media.Color color)
    {
        // The three channels sum to at most 765; under 550 counts as dark, e.g. mid grey 128 each
        // sums to 384. Alpha is ignored.
        return ((color.R + color.G + color.B) < 550);
    }

    public static System.Windows.Controls.MenuItem FindMenuItem(System.Windows.Controls.ContextMenu host, string childMenuItemName)
    {
        // The cast throws if a node with this name exists but is not a MenuItem; a missing name
        // gives null.
        return ((System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(host, childMenuItemName));
    }

    public static System.Windows.Controls.Separator FindSeparator(System.Windows.Controls.ContextMenu host, string separatorName)
    {
        return ((System.Windows.Controls.Separator)System.Windows.LogicalTreeHelper.FindLogicalNode(host, separatorName));
    }

    /// <summary>
    /// Constrains a multi-line string to a described amount of rows and columns.
    /// </summary>
    /// <param name="fullQuery">The full text candidate to trim rows and columns from.</param>
    /// <param name="maxRows">The number of rows to constrain to.</param>
    /// <param name="maxCols">The number of columns to constrain to.</param>
    /// <returns>The trimmed string or null</returns>
    public static string TruncateLines(string fullQuery, int maxRows, int maxCols)
    {
        if (!string.IsNullOrEmpty(fullQuery))
        {
            // Single-line text returns null, not the input, so callers must handle null for text
            // with no line break.
            int newLineFirstIndex = fullQuery.IndexOf(Constant.CrLf);
            if (newLineFirstIndex == -1)
            {
                newLineFirstIndex = fullQuery.IndexOf('\n');
            }
            if (newLineFirstIndex == -1)
            {
                newLineFirstIndex = fullQuery.IndexOf('\u000B');
            }
            if (newLineFirstIndex == -1)
            {
                newLineFirstIndex = fullQuery.IndexOf('\u000C');
            }
            if (newLineFirstIndex == -1)
            {
                newLineFirstIndex = fullQuery.IndexOf('\r');
            }

            if (newLineFirstIndex > -1)
            {
                // CRLF comes first in the separators so it splits as one break instead of leaving
                // an empty line between CR and LF.
                string[] lines = fullQuery.Split(new[] { Constant.CrLf, Constant.Cr, Constant.Lf, Constant.Vt, Constant.Ff}, StringSplitOptions.None)
                    .Take(maxRows)
                    .ToArray();
                for (int i = 0; i <= lines.Length - 1; i++)
                {
                    lines[i] = StringUtil.AbbreviateWithEllipsis(lines[i], maxCols);
                }
                // Lines are always rejoined with CRLF, whatever break the input used.
                return string.Join(Constant.CrLf, lines);
            }
        }

        return null;
    }
    /// <summary>
    /// Scrolls the named control in the container of an item into view (the validation of item
    /// lists shows an item's field before reporting it).
    /// </summary>
    public static void EnsureItemVisible(System.Windows.Controls.ItemsControl host, object item, string controlName)
    {
        Morph.CSContracts.Util.WpfUtil.FindItemControl(host, item, controlName, true)?.BringIntoView();
    }

    /// <summary>
    /// Scrolls the named control in the container of an item into view and focuses it, when it
    /// can take the focus.
    /// </summary>
    public static void SetFocusOnFirstAccessibleControl(System.Windows.Controls.ItemsControl host, object item, string controlName)
    {
        var control = Morph.CSContracts.Util.WpfUtil.FindItemControl(host, item, controlName, true);
        if (control != null && control.Focusable && control.IsEnabled)
        {
            control.BringIntoView();
            control.Focus();
        }
    }

    /// <summary>
    /// Scrolls the list until the item is in view, then focuses the named control in its container
    /// (the rules list shows the rule a validation message is about).
    /// </summary>
    public static void ScrollToItem(System.Windows.Controls.ItemsControl host, object item, string controlName)
    {
        Morph.CSContracts.Util.WpfUtil.ScrollToItem(host, item);
        SetFocusOnFirstAccessibleControl(host, item, controlName);
    }

    /// <summary>
    /// Focuses the text box of the given name in the container of an item.
    /// </summary>
    public static void SetFocusOnTextBoxOfItemByName(System.Windows.Controls.ItemsControl host, object item, string textBoxName)
    {
        var textBox = Morph.CSContracts.Util.WpfUtil.FindItemControl<System.Windows.Controls.TextBox>(host, item, textBoxName, true);
        if (textBox != null)
        {
            textBox.BringIntoView();
            textBox.Focus();
        }
    }
}
