namespace App
{
    /// <summary>
    /// A window that wants to know when a dialog it owns becomes active and when it closes (see
    /// <see cref="DialogWindow"/>).
    /// </summary>
    internal interface IDialogOwner
    {
        void OnMorphWindowActivated();

        void OnMorphWindowDeactivated();
    }
}
