/*
 * A resizable modal dialog that previews a column's cells and lets the user accept them.
 * EditColumnFormat configures it through its setters, shows it modally, and on OK copies the
 * accepted cell set and the data-changed flag back through ref parameters. On load, if a loader is
 * set, the loading panel fetches a dataset while OK stays disabled until OnPreviewLoaded fires.
 * Without a loader, it shows the supplied cells directly. Load errors replace the preview with the
 * error panel. Closing runs the close callback and disposes the loading panel.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
  internal sealed partial class DatasetPreviewDialog : DialogWindow
  {
    /// <summary>
    /// When this is null, LoadPreview shows the stored cell set instead of loading anything.
    /// </summary>
    private Func<Task<Dataset>> datasetLoader;
    /// <summary>
    /// Invoked from OnClosing whether the dialog was accepted or cancelled.
    /// </summary>
    private Action closeCallback;
    private string columnName = string.Empty;
    private CellSet cellSet;
    private ColumnFormat columnFormat;
    /// <summary>
    /// Set only through MarkDataChanged; EditColumnFormat hands it back as tooltipHasBeenDismissed
    /// after OK.
    /// </summary>
    private bool dataChanged;
    /// <summary>
    /// When this is non-empty, ShowErrorMessage puts it in front of every error text.
    /// </summary>
    private string errorPrefix = string.Empty;

    public DatasetPreviewDialog()
    {
      this.InitializeComponent();
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
    }

    public Func<Task<Dataset>> GetDatasetLoader()
    {
      return this.datasetLoader;
    }

    public void SetDatasetLoader(Func<Task<Dataset>> e)
    {
      this.datasetLoader = e;
    }

    public Action GetCloseCallback()
    {
      return this.closeCallback;
    }

    public void SetCloseCallback(Action e)
    {
      this.closeCallback = e;
    }

    public string ColumnName
    {
      get => this.columnName;
      set => this.columnName = value;
    }

    public CellSet GetCellSet() => this.cellSet;

    public void SetCellSet(CellSet e) => this.cellSet = e;

    public ColumnFormat GetColumnFormat() => this.columnFormat;

    public void SetColumnFormat(ColumnFormat e) => this.columnFormat = e;

    public bool GetDataChanged() => this.dataChanged;

    private void SetDataChanged(bool e) => this.dataChanged = e;

    public string GetErrorPrefix() => this.errorPrefix;

    public void SetErrorPrefix(string e) => this.errorPrefix = e;

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // Manual sizing together with the resize grip lets the user resize the preview freely.
      this.SizeToContent = SizeToContent.Manual;
      this.ResizeMode = ResizeMode.CanResizeWithGrip;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // e.Cancel is never set, so closing always proceeds. Exceptions from the callback or from
      // disposing are discarded.
      try
      {
        Action action = this.GetCloseCallback();
        if (action != null)
          action();
        this.LoadingPanel.Dispose();
      }
      catch (Exception)
      {
      }
    }

    private void OnLoaded(object sender, EventArgs e)
    {
      try
      {
        WpfUtil.RemoveWindowMinimizeButton((Window) this);
        WpfUtil.RemoveWindowMaximizeButton((Window) this);
        this.LoadingPanel.ShowLoading();
        this.ColumnNameLabel.Text = this.ColumnName;
        this.LoadPreview();
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    private void LoadPreview()
    {
      if (this.GetDatasetLoader() == null)
      {
        // Without a loader there is nothing to wait for, so the stored cells go straight to the
        // panel.
        this.LoadingPanel.ShowCells(this.GetCellSet(), null, this.ColumnName, this.GetColumnFormat());
      }
      else
      {
        try
        {
          // OK stays disabled until the preview loads: OnPreviewLoaded enables it, and
          // ShowErrorMessage keeps it disabled.
          this.OkButton.IsEnabled = false;
          WpfUtil.SetVisibility(false, (UIElement) this.ErrorPanel);
          WpfUtil.SetVisibility(true, (UIElement) this.LoadingPanel);
          this.LoadingPanel.LoadDataset(this.GetCellSet(), this.GetDatasetLoader(), this.ColumnName, this.GetColumnFormat());
        }
        catch (Exception ex)
        {
          // A failure while starting the load goes to the same error display as errors reported by
          // the connector.
          this.ShowErrorMessage(ex.Message);
        }
      }
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      try
      {
        this.Accept();
      }
      catch (Exception ex)
      {
        this.ReportError(ex, null);
      }
    }

    protected void MarkDataChanged(object sender, EventArgs e) => this.SetDataChanged(true);

    private void OnPreviewLoaded(object sender, EventArgs e) => this.OkButton.IsEnabled = true;

    private void OnConnectorError(object sender, ConnectorErrorEventArgs e) => this.ShowErrorMessage(e.Value);

    private void ShowErrorMessage(string message)
    {
      if (!string.IsNullOrEmpty(this.GetErrorPrefix()))
        message = this.GetErrorPrefix() + ResourceStrings.Lookup(1419672697) + message;
      this.ErrorPanel.Text = message;
      WpfUtil.SetVisibility(true, (UIElement) this.ErrorPanel);
      WpfUtil.SetVisibility(false, (UIElement) this.LoadingPanel);
      this.OkButton.IsEnabled = false;
    }

    private void Accept()
    {
      // The cells are taken from the loading panel, which can differ from the ones passed in.
      // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
      this.SetCellSet(this.LoadingPanel.GetCellSet());
      this.DialogResult = new bool?(true);
    }

    /// <summary>
    /// Returns true only when the user accepted. In that case datasetColumnCells and
    /// tooltipHasBeenDismissed are overwritten; otherwise both keep their incoming values.
    /// </summary>
    public static bool EditColumnFormat(
      Func<Task<Dataset>> datasetGetter,
      Action previewResetter,
      string columnName,
      ref CellSet datasetColumnCells,
      ref bool tooltipHasBeenDismissed,
      ColumnFormat columnFormat,
      Window owner,
      string additionalTooltip)
    {
      DatasetPreviewDialog cditor = new DatasetPreviewDialog()
      {
        ColumnName = columnName
      };
      cditor.SetCellSet(datasetColumnCells);
      cditor.SetDatasetLoader(datasetGetter);
      cditor.SetCloseCallback(previewResetter);
      cditor.SetColumnFormat(columnFormat);
      cditor.Owner = owner;
      cditor.SetErrorPrefix(additionalTooltip);
      DatasetPreviewDialog winDlg = cditor;
      // ShowDialog returns a nullable bool; closing without OK gives false here.
      int num = winDlg.ShowDialog().Value ? 1 : 0;
      if (num != 0)
      {
        datasetColumnCells = winDlg.GetCellSet();
        tooltipHasBeenDismissed = winDlg.GetDataChanged();
      }
      return num != 0;
    }
  }
}
