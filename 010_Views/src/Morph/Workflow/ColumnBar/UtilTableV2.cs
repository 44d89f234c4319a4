using System.Windows;

namespace Morph.Workflow.ColumnBar
{
    /// <summary>
    /// The resource keys of the plain table's column handle background, which the column bar takes
    /// as its own: the enabled one while a column (or the column finder) is shown, the disabled one
    /// when the table has no columns. They name the system's control brushes.
    /// </summary>
    internal static class UtilTableV2
    {
        public static readonly object PlainTableColumnHandleBackgroundEnableKey = SystemColors.ControlBrushKey;

        public static readonly object PlainTableColumnHandleBackgroundDisableKey = SystemColors.ControlLightBrushKey;
    }
}
