using Morph.CSContracts.Localization;

namespace Editors
{
    /// <summary>
    /// The dialog base under the name the dialogs of this namespace use; the window behaviour is that of
    /// <see cref="Views.DialogWindowBase"/>.
    /// </summary>
    internal class DialogWindowBase : Views.DialogWindowBase
    {
        /// <summary>
        /// Localizes the text with this dialog as the owning object.
        /// </summary>
        protected string Localize(string text)
        {
            return Localizer.Localize(this, text);
        }

        /// <summary>
        /// Focuses the control of the given type and name, when the dialog holds one.
        /// </summary>
        protected void FocusControl<T>(string name) where T : System.Windows.Controls.Control
        {
            (FindName(name) as T)?.Focus();
        }
    }
}
