/*
 * Copies a dataset to the clipboard as text while showing a wait cursor and a progress overlay.
 * The caller sets the dataset with SetDataset and then awaits CopyAsync. ClipboardExporter builds
 * the text on a thread-pool thread so the UI thread stays free, and the overlay and cursor are
 * restored in every outcome.
 */
using System.Threading.Tasks;

using Morph.CSContracts;
using Morph.FSContracts;

namespace Views;

internal sealed class DatasetCopyControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
{
    private IDataset dataset;

    internal System.Windows.Controls.TextBlock HeaderText;

    internal ProgressOverlay progressOverlay;

    private bool contentLoaded;

    public DatasetCopyControl()
    {
        this.InitializeComponent();
    }

    public IDataset GetDataset()
    {
        return this.dataset;
    }

    public void SetDataset(IDataset b)
    {
        this.dataset = b;
    }

    public async Task<bool> CopyAsync()
    {
        // Returns false, with nothing copied, when no dataset is set or the dataset has no fields.
        if (this.GetDataset() == null || this.GetDataset().Fields.Length == 0)
        {
            return false;
        }

        // Large copies need confirmation. The cell count is rows times fields, so 20,000 rows of 5
        // fields gives 100,000 and prompts, while 19,999 rows do not. Declining the prompt returns
        // false.
        if (this.GetDataset().Length * this.GetDataset().Fields.Length >= 100 * 1000
            && !MessageDialogs.ConfirmYesNo(
                Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548538669)), this))
        {
            return false;
        }

        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        this.progressOverlay.ShowAfterDelay(ResourceStrings.ResolveString(548408008), 50, null, null);
        try
        {
            // Builds the text off the UI thread. The await resumes on the caller's context, so
            // when CopyAsync is called from the UI thread, the clipboard call and the cleanup run
            // back on it.
            var b = await System.Threading.Tasks.Task.Run(this.BuildClipboardText);
            if (!string.IsNullOrEmpty(b))
            {
                Morph.Wpf.Common.Utils.WinFormsUtil.CopyToClipboard(b, 10, 10);
            }

            // Returns true even when the built text is empty and nothing was put on the clipboard.
            return true;
        }
        finally
        {
            // Also runs when building the text throws, so the overlay is hidden and the wait
            // cursor cleared before the exception propagates.
            this.progressOverlay.Hide(true);
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (this.contentLoaded)
        {
            return;
        }

        this.contentLoaded = true;
        Uri b = new Uri(ResourceStrings.ResolveString(548408050), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, b);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    internal Delegate CreateEventDelegate(Type b, string d)
    {
        return Delegate.CreateDelegate(b, this, d);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
    {
        switch (b)
        {
            case 1:
                this.HeaderText = (System.Windows.Controls.TextBlock)d;
                break;
            case 2:
                this.progressOverlay = (ProgressOverlay)d;
                break;
            default:
                this.contentLoaded = true;
                break;
        }
    }

    private string BuildClipboardText()
    {
        return ClipboardExporter.BuildDatasetText(this.GetDataset());
    }
}
