namespace Views
{
    /// <summary>
    /// The delayed busy overlay of the views (ShowAfterDelay, Hide, CancelPending): the desktop's
    /// 013 App.Controls.BusyIndicator under the name the 010 pages place it by.
    /// </summary>
    internal class ProgressOverlay : App.Controls.BusyIndicator
    {
        /// <summary>The overlay's message under the name the loading placeholders set.</summary>
        public string Text
        {
            get => Message;
            set => Message = value;
        }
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

    /// <summary>
    /// The overlay as the placeholder a table view and an analysis object show while their content
    /// loads (set as their content with its text).
    /// </summary>
    internal sealed class LoadingPlaceholder : ProgressOverlay
    {
    }

    internal sealed class ProgressControl : ProgressOverlay
    {
    }

    internal sealed class LoadingIndicator : ProgressOverlay
    {
    }

    /// <summary>The overlay as the asset action panel (OpenActionControl) shows it over its tabs while it searches.</summary>
    internal sealed class StatusOverlay : ProgressOverlay
    {
    }

    /// <summary>The overlay as the connector repository's progress window shows it while it connects.</summary>
    internal sealed class CtlOperationProgress : ProgressOverlay
    {
    }

    /// <summary>The overlay as the computation dialog (its page Views/WorkflowDefaults.xaml) shows it while it loads and runs.</summary>
    internal sealed class DelayedBusyIndicator : ProgressOverlay
    {
    }

    /// <summary>The overlay as the add-data dialog's paste page (Views.ClipboardImportPanel) shows it while it reads the clipboard.</summary>
    internal sealed class DelayedMessage : ProgressOverlay
    {
    }
}
