using System.Windows;

namespace Morph
{
    /// <summary>
    /// What the input dialog takes: a text with no length limit (the module diagram's rename).
    /// </summary>
    internal enum InputDialogMode
    {
        Text
    }

    internal partial class InputDialog
    {
        /// <summary>
        /// <see cref="ShowDialog(ref string, string, int, bool, bool, string, string, Window)"/> for a mode: a text
        /// leaves the length unlimited.
        /// </summary>
        public static bool ShowDialog(ref string text, string title, InputDialogMode mode, bool isSingleLine, bool hasRemoveButton,
            string okButtonText = null, string requiredMessage = null, Window owner = null)
            => ShowDialog(ref text, title, 0, isSingleLine, hasRemoveButton, okButtonText, requiredMessage, owner);
    }
}
