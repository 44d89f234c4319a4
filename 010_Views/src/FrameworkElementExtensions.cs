using System.Windows;
using System.Windows.Controls.Primitives;

/// <summary>
/// WpfUtil's layout helpers in the extension form the sidebar panels and the action container call them
/// (element.ActualHeightWithMargins(), tabControl.FocusSelectedItem(), canCopy.EnableControls(button)).
/// </summary>
internal static class FrameworkElementExtensions
{
    public static double ActualHeightWithMargins(this FrameworkElement element) => WpfUtil.ActualHeightWithMargins(element);

    public static void FocusSelectedItem(this Selector selector) => WpfUtil.FocusSelectedItem(selector);

    public static void EnableControls(this bool enable, params UIElement[] elements) => WpfUtil.EnableControls(enable, elements);

    /// <summary>
    /// Moves the keyboard focus to the element, as the dialogs and editors focus their first control (btnOK.SetFocus()).
    /// </summary>
    public static void SetFocus(this UIElement element) => element.Focus();
}
