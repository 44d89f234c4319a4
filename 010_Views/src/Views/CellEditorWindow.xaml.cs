/*
 * Shows a modal dialog that previews one cell in an embedded preview panel and hands back the
 * value the user accepts. EditCell copies its arguments onto a new window and shows it. On Loaded,
 * the window titles itself with the column name and starts the preview load. The panel's events
 * drive the OK button: it stays disabled while loading or after an error, and is enabled once a
 * value loads. Accepting copies the panel's value into Value and closes the dialog, after which
 * EditCell writes it back to the caller.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    /// <summary>
    /// Dialog that previews a single cell and returns the accepted value.
    /// </summary>
    internal sealed partial class CellEditorWindow : DialogWindowBase
    {
        /// <summary>
        /// Asynchronous source of the dataset the preview reads from; when it is null, LoadPreview
        /// does nothing and no preview is shown.
        /// </summary>
        private Func<Task<Dataset>> datasetLoader;
        /// <summary>
        /// Optional action run from OnClosing before the preview panel is disposed.
        /// </summary>
        private Action closingCallback;
        /// <summary>
        /// Holds the starting cell passed to the preview and, after acceptance, the value chosen in
        /// the panel.
        /// </summary>
        private Cell value;
        private ColumnFormat columnFormat;
        private string columnName = string.Empty;
        /// <summary>
        /// When non-empty, this is put in front of every message shown in the error panel.
        /// </summary>
        private string errorPrefix = string.Empty;

        public CellEditorWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        public Func<Task<Dataset>> GetDatasetLoader()
        {
            return datasetLoader;
        }

        public void SetDatasetLoader(Func<Task<Dataset>> loader)
        {
            datasetLoader = loader;
        }

        public Action GetClosingCallback()
        {
            return closingCallback;
        }

        public void SetClosingCallback(Action callback)
        {
            closingCallback = callback;
        }

        public string ColumnName
        {
            get
            {
                return columnName;
            }
            set
            {
                columnName = value;
            }
        }

        public Cell Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public ColumnFormat GetColumnFormat()
        {
            return columnFormat;
        }

        public void SetColumnFormat(ColumnFormat format)
        {
            columnFormat = format;
        }

        public string GetErrorPrefix()
        {
            return errorPrefix;
        }

        public void SetErrorPrefix(string prefix)
        {
            errorPrefix = prefix;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Turns off sizing to content so the user can resize the window with the grip.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // The callback runs first and the panel is disposed second, so an exception from
                // the callback skips the disposal. Any exception is swallowed so the window still
                // closes.
                GetClosingCallback()?.Invoke();
                previewPanel.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);
                // Done on Loaded rather than in the constructor because EditCell assigns
                // ColumnName and the loader only after the window is constructed.
                titleBlock.Text = ColumnName;
                LoadPreview();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void LoadPreview()
        {
            if (GetDatasetLoader() == null)
            {
                return;
            }

            try
            {
                // OK stays disabled until PreviewPanel_ValueLoaded fires, so a cell that has not
                // finished loading cannot be accepted.
                okButton.IsEnabled = false;
                WpfUtil.SetVisibility(false, errorPanel);
                WpfUtil.SetVisibility(true, previewPanel);
                previewPanel.Load(Value, GetDatasetLoader(), ColumnName, GetColumnFormat());
            }
            catch (Exception ex)
            {
                // A synchronous failure in Load takes the same path as the asynchronous LoadFailed
                // event.
                ShowError(ex.Message);
            }
        }

        private void PreviewPanel_ValueAccepted(object sender, EventArgs e)
        {
            try
            {
                Accept();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void PreviewPanel_ValueLoaded(object sender, EventArgs e)
        {
            okButton.IsEnabled = true;
        }

        private void PreviewPanel_LoadFailed(object sender, ConnectorErrorEventArgs e)
        {
            ShowError(e.Value);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Accept();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void ShowError(string message)
        {
            if (!string.IsNullOrEmpty(GetErrorPrefix()))
            {
                // Example: prefix "Import" and message "timeout" become "Import", then the
                // looked-up resource string, then "timeout".
                message = string.Concat(GetErrorPrefix(), ResourceStrings.Lookup(1419672697), message);
            }

            errorPanel.Text = message;
            WpfUtil.SetVisibility(true, errorPanel);
            WpfUtil.SetVisibility(false, previewPanel);
            // Swapping the panels and disabling OK means no value can be accepted after a failure.
            okButton.IsEnabled = false;
        }

        private void Accept()
        {
            // Setting DialogResult to true closes the modal window, which runs OnClosing.
            Value = previewPanel.Value;
            DialogResult = true;
        }

        public static bool EditCell(Func<Task<Dataset>> loader, Action closingCallback, string columnName, ref Cell value, ColumnFormat format, Window owner, string errorPrefix)
        {
            var window = new CellEditorWindow { ColumnName = columnName, Value = value };
            window.SetDatasetLoader(loader);
            window.SetClosingCallback(closingCallback);
            window.SetColumnFormat(format);
            window.Owner = owner;
            window.SetErrorPrefix(errorPrefix);

            // The caller's ref argument is overwritten only when the dialog was accepted; on
            // cancel it keeps its original cell.
            bool accepted = window.ShowDialog().Value;
            if (accepted)
            {
                value = window.Value;
            }

            return accepted;
        }
    }
}
