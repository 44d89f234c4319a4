/*
 * A user control that turns clipboard text into a Dataset, using the user's choices of header row,
 * column separator and decimal separator. Once loaded, it listens to the main window's clipboard
 * monitor. On load and on every clipboard change it re-checks whether the clipboard holds text,
 * switches the notice and the input controls to match, and raises Changed. Pasting reads the
 * clipboard, parses it on a worker thread and raises DatasetImported with the result. Dispose
 * detaches the clipboard handler, so the owner should call it when the panel is no longer used.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace Views
{
  internal sealed partial class ClipboardImportPanel : UserControl, IDisposable
  {
    public ClipboardImportPanel()
    {
      this.InitializeComponent();
      this.TextSeparatorBox.Initialize<TextSeparatorType>(TextSeparatorType.Tab, TextSeparatorType.Custom, TextSeparatorType.FixedWidth);
      this.DecimalSeparatorBox.Initialize<DecimalSeparator>(DecimalSeparator.Dot);
      // The clipboard subscription is made on Loaded rather than here, so building the panel alone
      // attaches nothing to the monitor.
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
    }

    private void OnLoaded(object sender, EventArgs e)
    {
      AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged += new EventHandler(this.OnClipboardChanged);
      this.UpdateControlState();
      // Raising Changed after the first state update lets listeners react to the initial clipboard
      // contents the same way they react to later changes.
      this.RaiseChanged(EventArgs.Empty);
    }

    private void UpdateControlState()
    {
      // The inputs are enabled only when the clipboard holds text, and the notice is shown only
      // when it does not.
      bool state = AppServices.GetClipboardService().HasText();
      WpfUtil.SetVisibility(!state, (UIElement) this.NoticePanel);
      WpfUtil.EnableControls(state, (UIElement) this.PasteBox, (UIElement) this.HeaderCheckBox, (UIElement) this.TextSeparatorBox, (UIElement) this.DecimalSeparatorBox);
    }

    /// <summary>
    /// A new delegate for the same method and target compares equal, so this removes the handler
    /// added in OnLoaded. Without it, the monitor keeps a reference to the panel.
    /// </summary>
    public void Dispose() => AppServices.GetMainWindow().GetClipboardMonitor().ClipboardChanged -= new EventHandler(this.OnClipboardChanged);

    private async void OnPasteClick(object sender, RoutedEventArgs e)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        string text = Clipboard.GetText();
        // With empty or missing text, nothing is parsed and no event is raised; only the cursor is
        // reset.
        if (!string.IsNullOrEmpty(text))
        {
          // The options are read here on the UI thread because the worker thread below must not
          // touch the controls.
          bool hasHeader = this.HeaderCheckBox.IsChecked.Value;
          TextSeparator textSeparator = this.GetTextSeparator();
          DecimalSeparator decimalSeparator = this.GetDecimalSeparator();
          BusyIndicator.Show(ResourceStrings.Lookup(1419652202), 500);
          // The parse runs on the thread pool to keep the UI responsive. The await resumes on the
          // UI thread, so the busy indicator and the import event are handled there.
          Dataset dataset = await Task.Run<Dataset>((Func<Dataset>) (() => ClipboardTextImportDriver.ParseDataset(text, hasHeader, textSeparator, decimalSeparator)));
          BusyIndicator.Hide();
          this.RaiseImported(dataset);
        }
        Mouse.OverrideCursor = (Cursor) null;
      }
      catch (Exception ex)
      {
        // Any failure while reading the clipboard or parsing clears the cursor and busy indicator,
        // reports the exception, and shows a message ending with the exception text.
        Mouse.OverrideCursor = (Cursor) null;
        BusyIndicator.Hide();
        ErrorReporter.Report(ex, ResourceStrings.Lookup(1419652223));
        MessageService.ShowError(ResourceStrings.Lookup(1419669236) + ex.Message, null);
      }
    }

    private void OnClipboardChanged(object sender, EventArgs e)
    {
      this.UpdateControlState();
      this.RaiseChanged(EventArgs.Empty);
    }

    private TextSeparator GetTextSeparator() => new TextSeparator(this.GetTextSeparatorType());

    private TextSeparatorType GetTextSeparatorType() => this.TextSeparatorBox.SelectedEnumValue<TextSeparatorType>();

    private DecimalSeparator GetDecimalSeparator() => this.DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();

    public event EventHandler Changed;

    public event ObjectEventHandler<Dataset> DatasetImported;

    protected void RaiseChanged(EventArgs e)
    {
      // The delegate is copied to a local before the null check, so a handler removed between the
      // check and the call cannot cause a null invocation.
      EventHandler testDataIsPresent = this.Changed;
      if (testDataIsPresent == null)
        return;
      testDataIsPresent((object) this, e);
    }

    protected void RaiseDatasetImported(ObjectEventArgs<Dataset> e)
    {
      ObjectEventHandler<Dataset> clipboardImportCompleted = this.DatasetImported;
      if (clipboardImportCompleted == null)
        return;
      clipboardImportCompleted((object) this, e);
    }

    protected void RaiseImported(Dataset ds) => this.RaiseDatasetImported(new ObjectEventArgs<Dataset>(ds));
  }
}
