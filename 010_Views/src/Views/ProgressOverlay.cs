namespace Views
{
    /// <summary>
    /// The delayed busy overlay of the views (ShowAfterDelay, Hide, CancelPending): the desktop's
    /// 013 App.Controls.BusyIndicator under the name the 010 pages place it by.
    /// </summary>
    internal class ProgressOverlay : App.Controls.BusyIndicator
    {
    }

    /// <summary>The same overlay under the other names the 010 pages give it.</summary>
    internal sealed class ProgressOverlayControl : ProgressOverlay
    {
    }

    internal sealed class BusyOverlay : ProgressOverlay
    {
    }

    internal sealed class LoadingOverlay : ProgressOverlay
    {
    }

    internal sealed class LoaderPanel : ProgressOverlay
    {
    }
}
