/*
 * Lets the user turn text on the clipboard into a Dataset through a modal dialog. While the dialog
 * is open it follows the shell's clipboard-change events, so the import controls are enabled only
 * while the clipboard passes verification. OK reads the header and separator choices, parses the
 * text on a worker thread and stores the result before closing. ShowImportDialog returns that
 * dataset, or null when the dialog is cancelled.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Cbs;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.Engine;
using Morph.FSContracts;
using static Morph.CSContracts.Util.WpfUtil;

namespace App.Views
{
  internal sealed partial class ClipboardImportDialog
  {
    public ClipboardImportDialog()
    {
      InitializeComponent();
      // Only comma, tab and custom are offered as column separators; the decimal box starts from
      // the application's preference and thousands grouping starts at none.
      SeparatorTypeBox.Initialize(TextSeparatorType.Comma, TextSeparatorType.Tab, TextSeparatorType.Custom);
      DecimalSeparatorBox.Initialize(AppShell.Instance.Preferences.GetDecimalSeparator());
      ThousandSeparatorBox.Initialize(ThousandSeparator.None);
      // Subscribing to clipboard changes waits until Loaded and is undone in OnClosed, so the
      // shell event stops calling into a closed dialog.
      Loaded += OnWindowLoaded;
    }

    public Dataset GetDataset()
    {
      return m_dataset;
    }

    #region Private

    private void SetDataset(Dataset x)
    {
      m_dataset = x;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Escape closes without setting DialogResult, so ShowDialog does not return true and
      // ShowImportDialog yields null.
      if (e.Key == Key.Escape)
      {
        Close();
        e.Handled = true;
      }
      base.OnPreviewKeyDown(e);
    }

    protected override void OnClosed(System.EventArgs e)
    {
      AppShell.Shell.ClipboardChanged -= ShellClipboardChanged;
      // OnOk reads this after its await, since the window may be closed while parsing runs.
      m_closed = true;
      base.OnClosed(e);
    }

    #endregion

    #region Event handlers

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
      AppShell.Shell.ClipboardChanged += ShellClipboardChanged;
      UpdateControls();
    }

    private void ShellClipboardChanged(object sender, System.EventArgs e)
    {
      UpdateControls();
    }

    private void UpdateControls()
    {
      var valid = AppShell.ClipboardWatcher.VerifyClipboard();
      WpfUtil.SetVisibility(!valid, EmptyNotice);
      WpfUtil.EnableControls(valid, ImportTrigger, HeaderCheckBox, SeparatorTypeBox, DecimalSeparatorBox, ThousandSeparatorBox);
    }

    private async void OnOk(object sender, RoutedEventArgs e)
    {
      try
      {
        var str = Clipboard.GetText();
        // Empty clipboard text leaves the dialog open with nothing imported.
        if (!string.IsNullOrEmpty(str))
        {
          var firstRowHeaders = HeaderCheckBox.IsChecked.Value;
          var decimalSeparator = GetDecimalSeparator();
          var thousandSeparator = GetThousandSeparator();
          var sep = GetTextSeparator();
          // This returns before the wait cursor is set, so a rejected separator pair needs no
          // cursor cleanup.
          if (!ValidationHelper.OnInputParseError(decimalSeparator, thousandSeparator, DecimalSeparatorBox))
          {
            return;
          }
          Mouse.OverrideCursor = Cursors.Wait;
          BusyIndicator.SetVisualStatusIfTooLong(L("Status_ConvertingData"), null, null, 500);
          // Parsing runs off the UI thread, and the await resumes on the UI thread, where the busy
          // status and dialog result are updated.
          var dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(str, firstRowHeaders, sep, decimalSeparator, thousandSeparator));
          BusyIndicator.ClearVisualStatus();
          SetDataset(dataset);
          // Setting DialogResult on a window that has already closed would throw, so in that case
          // the parsed dataset is stored but the dialog result is left alone.
          if (!m_closed)
          {
            DialogResult = true;
          }
        }
        Mouse.OverrideCursor = null;
      }
      catch (System.Exception ex)
      {
        // A failure in reading or parsing resets the cursor and busy status, logs the error and
        // shows its message while the dialog stays open.
        Mouse.OverrideCursor = null;
        BusyIndicator.ClearVisualStatus();
        ErrorLogger.Caught(ex, nameof(OnOk));
        ErrorReporter.Show(string.Format(L("Msg_FileReadFailed"), ex.Message), this);
      }
    }

    #endregion

    private TextSeparator GetTextSeparator()
    {
      return new TextSeparator(GetSeparator());
    }

    private TextSeparatorType GetSeparator()
    {
      return SeparatorTypeBox.SelectedEnumValue<TextSeparatorType>();
    }

    private DecimalSeparator GetDecimalSeparator()
    {
      return DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
    }

    private ThousandSeparator GetThousandSeparator()
    {
      return ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
    }

    #region Private member data

    private Dataset m_dataset;
    private bool m_closed;

    #endregion

    public static Dataset ShowImportDialog(Window owner)
    {
      var dlg = new ClipboardImportDialog { Owner = owner };
      var res = dlg.ShowDialog();
      // ShowDialog returns a nullable bool, and only an explicit true counts as a successful
      // import.
      if (res == true)
      {
        return dlg.GetDataset();
      }
      return null;
    }
  }
}
