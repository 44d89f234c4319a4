namespace Views
{
    /// <summary>
    /// The delayed busy overlay of the views (ShowAfterDelay, Hide, CancelPending): the desktop's
    /// 013 App.Controls.BusyIndicator under the name the 010 pages place it by.
    /// </summary>
    internal class ProgressOverlay : App.Controls.BusyIndicator
    {
    }
}
