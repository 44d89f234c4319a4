using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Util;

/// <summary>
/// Defines utility methods for various WPF controls.
/// </summary>
public static class ControlsUtil
{
    /// <summary>
    /// The max number of chars to show in tooltips when showing multiple lines of tooltip text.
    /// </summary>
    public const int MaxToolTipChars = 150;

    /// <summary>
    /// The max number of lines to show in tooltips that are displayed on multiple lines.
    /// </summary>
    public const int MaxToolTipLines = 3;

    /// <summary>
    /// Determines whether there's been a 'big' mouse move based on two mouse down/up points.
    /// </summary>
    /// <param name="pt1">The first mouse location.</param>
    /// <param name="pt2">The second mouse location.</param>
    /// <param name="dx">The horizontal mouse move distance considered to be 'big'. Defaults to <see cref="System.Windows.SystemParameters.MinimumHorizontalDragDistance"/>.</param>
    /// <param name="dy">The vertical mouse move distance considered to be 'big'. Defaults to <see cref="System.Windows.SystemParameters.MinimumVerticalDragDistance"/>.</param>
    /// <returns>Whether there's been a big mouse move based on the given mouse locations.</returns>
    public static bool IsBigMouseMove(Point pt1, Point pt2, double? dx = null, double? dy = null)
    {
        // A null argument falls back to the system drag threshold, so callers that pass nothing
        // get the same sensitivity as native drag-and-drop.
        dx ??= SystemParameters.MinimumHorizontalDragDistance;
        dy ??= SystemParameters.MinimumVerticalDragDistance;

        // Either axis alone is enough: a move of 0 horizontally and 4 vertically counts as big
        // when the vertical threshold is 4. The comparison is inclusive, so a move exactly equal
        // to the threshold counts.
        return Math.Abs(pt2.X - pt1.X) >= dx || Math.Abs(pt2.Y - pt1.Y) >= dy;
    }

    /// <summary>
    /// Looks in the given <paramref name="el"/> element for controls of type <typeparamref name="T"/>, and for each one of them
    /// whose name is NOT contained in <paramref name="exceptNames"/>, sets their Template to the one found locally in the <paramref name="el"/>
    /// element with the name of <paramref name="templateName"/>. If you want to set the template for ALL controls of type <typeparamref name="T"/> no
    /// matter what their name is, then just call <see cref="ApplyTemplateExceptTypes{T}"/> without any exception types.
    /// </summary>
    /// <param name="el">The element to search the control templates in.</param>
    /// <param name="templateName">Name of the template to use for assigning to all controls of type <typeparamref name="T"/>.</param>
    /// <param name="exceptNames">The names of the controls to ignore. These controls will not have their template changed.</param>
    public static void ApplyTemplate<T>(FrameworkElement el, string templateName, params string[] exceptNames) where T : Control
    {
        // The template is looked up once per matching control, so a missing resource throws on the
        // first control that is not excluded. If nothing matches, the lookup never runs.
        foreach (T ctl in WpfUtil.FindVisualChildren<T>(el))
        {
            // Names are compared exactly; controls without an x:Name have an empty name and are
            // skipped only if the empty string is in the list.
            if (!exceptNames.Contains(ctl.Name))
            {
                ctl.Template = (ControlTemplate)el.FindResource(templateName);
            }
        }
    }

    /// <summary>
    /// Looks in the given <paramref name="el"/> element for controls of type <typeparamref name="T"/>, and for each one of them
    /// whose type is NOT contained in <paramref name="exceptTypes"/>, sets their Template to the one found locally in the <paramref name="el"/>
    /// element with the name of <paramref name="templateName"/>. 
    /// </summary>
    /// <param name="el">The element to search the control templates in.</param>
    /// <param name="templateName">Name of the template to use for assigning to all controls of type <typeparamref name="T"/>.</param>
    /// <param name="exceptTypes">The types of the controls to ignore. These controls will not have their template changed.</param>
    public static void ApplyTemplateExceptTypes<T>(FrameworkElement el, string templateName, params Type[] exceptTypes) where T : Control
    {
        foreach (T ctl in WpfUtil.FindVisualChildren<T>(el))
        {
            // Only the exact runtime type is compared, so a subclass of an excluded type still
            // gets the template.
            if (!exceptTypes.Contains(ctl.GetType()))
            {
                ctl.Template = (ControlTemplate)el.FindResource(templateName);
            }
        }
    }

    /// <summary>
    /// If a control named <paramref name="controlName"/> exists within the items control, sets focus on this control. I.e. in situations like these in XAML:
    /// <code>
    /// &lt;DataGrid x:Name="dataGrid" AutoGenerateColumns="False" ItemsSource="{Binding Data}" SelectionChanged="dataGrid_SelectionChanged">
    ///     &lt;DataGrid.Columns>
    ///         &lt;DataGridTemplateColumn Header="dataGridFoo">
    ///             &lt;DataGridTemplateColumn.CellTemplate>
    ///                 &lt;DataTemplate>
    ///                     &lt;DockPanel>
    ///                         &lt;CheckBox x:Name="dataGridFoo" IsChecked="{Binding SomeBool}"/>
    ///                     &lt;/DockPanel>
    ///                 &lt;/DataTemplate>             
    ///             &lt;/DataGridTemplateColumn.CellTemplate>
    ///         &lt;/DataGridTemplateColumn>
    ///     &lt;/DataGrid.Columns>
    /// &lt;/DataGrid>
    /// </code>
    /// This method tells the DataGrid's "SelectionChanged" event handler the following:<br/>
    /// "Hey DataGrid, when we changed the SelectedItem, focus on the CheckBox _inside_ the DataGrid at the CellTemplate, within the column named 'dataGridFoo'".
    /// </summary>
    /// <param name="ctlItems">The items control to search in.</param>
    /// <param name="item">An item from within the values collection of the items control.</param>
    /// <param name="controlName">Name of the control (x:Name="xyz") to try to find within the items control and focus on.</param>
    public static void FocusItemControl(ItemsControl ctlItems, object item, string controlName)
    {
        Control? ctl = WpfUtil.FindItemControl(ctlItems, item, controlName, true);
        if (ctl != null)
        {
            // Focus is called through reflection by name, so any control type exposing a Focus
            // method works without a cast.
            ReflectionUtil.InvokeInstanceMethod(ctl, "Focus", null);
        }
    }

    /// <summary>
    /// If a control named <paramref name="controlName"/> exists within the items control, sets focus on this control. I.e. in situations like these in XAML:
    /// <code>
    /// &lt;DataGrid x:Name="dataGrid" AutoGenerateColumns="False" ItemsSource="{Binding Data}" SelectionChanged="dataGrid_SelectionChanged">
    ///     &lt;DataGrid.Columns>
    ///         &lt;DataGridTemplateColumn Header="dataGridFoo">
    ///             &lt;DataGridTemplateColumn.CellTemplate>
    ///                 &lt;DataTemplate>
    ///                     &lt;DockPanel>
    ///                         &lt;CheckBox x:Name="dataGridFoo" IsChecked="{Binding SomeBool}"/>
    ///                     &lt;/DockPanel>
    ///                 &lt;/DataTemplate>             
    ///             &lt;/DataGridTemplateColumn.CellTemplate>
    ///         &lt;/DataGridTemplateColumn>
    ///     &lt;/DataGrid.Columns>
    /// &lt;/DataGrid>
    /// </code>
    /// This method tells the DataGrid's "SelectionChanged" event handler the following:<br/>
    /// "Hey DataGrid, when we changed the SelectedItem, focus on the CheckBox _inside_ the DataGrid at the CellTemplate, within the column named 'dataGridFoo'".
    /// </summary>
    /// <param name="ctlItems">The items control to search in.</param>
    /// <param name="index">The index of an item from within the values collection of the items control.</param>
    /// <param name="controlName">Name of the control (x:Name="xyz") to try to find within the items control and focus on.</param>
    public static void FocusItemControl(ItemsControl ctlItems, int index, string controlName)
    {
        // This overload passes false where the item overload passes true to the lookup; the two
        // overloads differ in that flag as well as in how the item is identified.
        Control? ctl = WpfUtil.FindItemControl(ctlItems, index, controlName, false);
        if (ctl != null)
        {
            ReflectionUtil.InvokeInstanceMethod(ctl, "Focus", null);
        }
    }

    /// <summary>
    /// Modifies the location of the given rectangle for WPF drawing specifics, i.e. having pixel-perfect rendering.
    /// </summary>
    /// <param name="rect">The rectangle to adjust.</param>
    /// <returns>The adjusted rectangle.</returns>
    public static Rect AdjustRectForWpfDrawing(Rect rect)
    {
        // Only the position is shifted. Width and height stay as they are, so the far edges move
        // by the same half unit.
        return new Rect(AddHalfIfWhole(rect.X), AddHalfIfWhole(rect.Y), rect.Width, rect.Height);
    }

    /// <summary>
    /// Adds 0.5 to the given value if its fraction part is 0, otherwise it just returns the value unmodified. This is done
    /// for having pixel-perfect rendering in WPF.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>The modified value.</returns>
    public static double AddHalfIfWhole(double value)
    {
        // A whole coordinate such as 10 becomes 10.5, putting a 1-unit line on a pixel centre
        // instead of across two pixels. A value such as 10.3 is returned unchanged.
        return !NumberUtil.IsWholeNumber(value) ? value : value + 0.5;
    }

    /// <summary>
    /// Gets the given format from the given data object. Safe version which won't throw exceptions in case the data object cannot produce the given format.
    /// </summary>
    /// <typeparam name="T">The type of data to get from the data object, i.e. string, IEnumerable, etc.</typeparam>
    /// <param name="data">The data object to get the data for.</param>
    /// <returns>The data object if it can produce the given format, null otherwise.</returns>
    public static T? SafeGetFromDataObject<T>(IDataObject data)
    {
        try
        {
            // The presence check comes first so that an absent format gives the default of T
            // rather than an exception. Any exception from either call also gives the default.
            return !data.GetDataPresent(typeof(T)) ? default : (T)data.GetData(typeof(T));
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Gets the given format from the given data object. Safe version which won't throw exceptions in case the data object cannot produce the given format.
    /// </summary>
    /// <param name="data">The data object to get the data for.</param>
    /// <param name="format">The format to get from the data object.</param>
    /// <typeparam name="T">The type of data to get from the data object, i.e. string, IEnumerable, etc.</typeparam>
    /// <returns>The data object if it can produce the given format, null otherwise.</returns>
    public static T? SafeGetFromDataObject<T>(IDataObject data, string format)
    {
        try
        {
            // The format string decides availability, but the cast is to T. A present format of
            // another type throws inside the try and yields the default.
            return !data.GetDataPresent(format) ? default : (T)data.GetData(format);
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Determines whether the given color is 'darkish'. If it is, <see langword="true"/> is returned. 
    /// </summary>
    /// <param name="color">The color to examine.</param>
    /// <returns><see langword="true"/> if it's a 'darkish' color, or <see langword="false"/> if it's a 'brightish' color.</returns>
    public static bool IsDarkColor(Color color)
    {
        // The threshold is on the plain channel sum, with a maximum of 765. For example,
        // 200+200+149=549 counts as dark, while 200+200+150=550 does not.
        return color.R + color.G + color.B < 550;
    }

    /// <summary>
    /// Finds a context menu item for the context menu by the given <paramref name="name"/>.
    /// </summary>
    /// <param name="contextMenu">The context menu to search menu items for.</param>
    /// <param name="name">The name of the menu item to look for.</param>
    /// <returns>The menu item if found, or <see langword="null"/> if it wasn't.</returns>
    public static MenuItem? FindContextMenuItemByName(ContextMenu contextMenu, string name)
    {
        // The direct cast throws if the named node exists but is not a MenuItem. A missing name
        // gives null.
        return (MenuItem?)LogicalTreeHelper.FindLogicalNode(contextMenu, name);
    }

    /// <summary>
    /// Finds a context menu separator for the context menu by the given <paramref name="name"/>.
    /// </summary>
    /// <param name="contextMenu">The context menu to search menu separators for.</param>
    /// <param name="name">The name of the menu separator to look for.</param>
    /// <returns>The menu separator if found, or <see langword="null"/> if it wasn't.</returns>
    public static Separator? FindContextMenuSeparatorByName(ContextMenu contextMenu, string name)
    {
        // The direct cast throws if the named node exists but is not a Separator.
        return (Separator?)LogicalTreeHelper.FindLogicalNode(contextMenu, name);
    }

    /// <summary>
    /// Gets a multiline tooltip with a maximum of <paramref name="maxLines"/> lines that also have a maximum of <paramref name="maxChars"/> total characters. 
    /// This can be used to display tooltips in a more readable format:<br/>
    /// "Hello, World!<br/>
    /// Welcome to Morph!<br/>
    /// How are things?"<br/><br/>
    /// Instead of showing a single wide line that's very difficult to read.
    /// </summary>
    /// <param name="value">The tooltip text value to wrap in multiple lines.</param>
    /// <param name="maxLines">The maximum number of lines to use.</param>
    /// <param name="maxChars">The maximum number of characters a single line can have. Note this might be affected by the max line number: if <paramref name="maxLines"/>=2 and <paramref name="maxChars"/>=100, a string of length 300 will wrap into max 2 lines of 100 characters each; the rest will get elided with ellipsis.</param>
    /// <returns>The wrapped string containing the results of the specified maximum number of lines and the specified maximum number of characters.</returns>
    public static string? GetMultilineToolTip(string value, int maxLines = MaxToolTipLines, int maxChars = MaxToolTipChars)
    {
        // Null or empty input returns null. Single-line text also returns null, so callers must
        // fall back to the original value.
        if (!string.IsNullOrEmpty(value))
        {
            // "\r\n" is searched first, so a Windows line ending is detected as one break before
            // the single characters are tried.
            int firstNewLineIdx = value.IndexOf("\r\n");
            if (firstNewLineIdx == -1)
            {
                firstNewLineIdx = value.IndexOf('\n');
            }

            if (firstNewLineIdx == -1)
            {
                firstNewLineIdx = value.IndexOf('\v');
            }

            if (firstNewLineIdx == -1)
            {
                firstNewLineIdx = value.IndexOf('\f');
            }

            if (firstNewLineIdx == -1)
            {
                firstNewLineIdx = value.IndexOf('\r');
            }

            // The split lists "\r\n" before "\r" and "\n", so a CRLF pair splits once and does not
            // leave an empty line between the parts.
            if (firstNewLineIdx > -1)
            {
                // Lines beyond maxLines are dropped, not elided. Each kept line is shortened on
                // its own to maxChars.
                string[] parts = value.Split(new[] { "\r\n", "\n", "\v", "\f", "\r" }, StringSplitOptions.None).Take(maxLines).ToArray();
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = StringUtil.AbbreviateWithEllipsis(parts[i], maxChars)!;
                }

                // Output always uses CRLF, whatever break the input used.
                return string.Join("\r\n", parts);
            }
        }

        return null;
    }
}
