namespace Views
{
    /// <summary>
    /// The dialog window under the name the dialogs of this namespace use; the window behaviour (owner, icon,
    /// error reporting) is that of <see cref="global::App.DialogWindow"/>.
    /// </summary>
    internal class DialogWindow : global::App.DialogWindow
    {
    }
}
