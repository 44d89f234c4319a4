using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Editors
{
    /// <summary>
    /// A dialog in which the user edits a cell value while a preview of the resulting dataset is shown.
    /// </summary>
    internal sealed partial class CellEditorWindow : DialogWindow
    {
        /// <summary>
        /// Invoked on each preview refresh; when it is null the window shows no preview and the OK
        /// button stays enabled.
        /// </summary>
        private Func<Task<Dataset>> datasetLoader;

        /// <summary>
        /// Runs on every close path, whether the dialog is accepted or cancelled, so release work
        /// placed here happens exactly once per closing.
        /// </summary>
        private Action completionAction;

        private string columnName;

        private Cell value;

        private ColumnFormat columnFormat;

        private string messagePrefix;

        public CellEditorWindow()
        {
            this.columnName = string.Empty;
            this.messagePrefix = string.Empty;

            InitializeComponent();

            Loaded += new RoutedEventHandler(OnLoaded);
        }

        #region Constructor Parameters

        /// <summary>
        /// Gets the function that calculates and then fetches the preview dataset.
        /// </summary>
        /// <returns>A function that calculates and then fetches a dataset.</returns>
        public Func<Task<Dataset>> GetDatasetLoader()
        {
            return this.datasetLoader;
        }

        /// <summary>
        /// Sets the function that calculates and then fetches the preview dataset.
        /// </summary>
        /// <param name="loader">A function that calculates and then fetches a dataset.</param>
        public void SetDatasetLoader(Func<Task<Dataset>> loader)
        {
            this.datasetLoader = loader;
        }

        /// <summary>
        /// Gets the action to perform when this window is closing, if any.
        /// </summary>
        /// <returns>The action run on closing.</returns>
        public Action GetCompletionAction()
        {
            return this.completionAction;
        }

        /// <summary>
        /// Sets the action to perform when this window is closing, if any.
        /// </summary>
        /// <param name="action">The action run on closing.</param>
        public void SetCompletionAction(Action action)
        {
            this.completionAction = action;
        }

        /// <summary>
        /// Gets or sets the name of the column that the dataset loader is writing its resulting column to.
        /// </summary>
        /// <value>A column name.</value>
        public string ColumnName
        {
            get
            {
                return this.columnName;
            }

            set
            {
                this.columnName = value;
            }
        }

        /// <summary>
        /// Gets or sets the cell value as this has been specified by the user.
        /// </summary>
        /// <value>The user-specified cell value.</value>
        public Cell Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Gets the format of the column the value is calculated for.
        /// </summary>
        /// <returns>The column format.</returns>
        public ColumnFormat GetColumnFormat()
        {
            return this.columnFormat;
        }

        /// <summary>
        /// Sets the format of the column the value is calculated for.
        /// </summary>
        /// <param name="format">The column format.</param>
        public void SetColumnFormat(ColumnFormat format)
        {
            this.columnFormat = format;
        }

        /// <summary>
        /// Gets the text that is put in front of every message this window displays.
        /// </summary>
        /// <returns>The message prefix.</returns>
        public string GetMessagePrefix()
        {
            return this.messagePrefix;
        }

        /// <summary>
        /// Sets the text that is put in front of every message this window displays.
        /// </summary>
        /// <param name="prefix">The message prefix.</param>
        public void SetMessagePrefix(string prefix)
        {
            this.messagePrefix = prefix;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Manual sizing and a resize grip are set after base initialization, so they win over any
        /// sizing set in markup.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// The completion action runs before the loading panel is disposed. Any exception from
        /// either step is swallowed, so closing is never cancelled or interrupted by cleanup.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                if (this.GetCompletionAction() != null)
                {
                    this.GetCompletionAction()();
                }

                this.LoadingPanel.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The caption buttons are removed on Loaded because the window handle exists by then.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                this.StatusText.Text = this.ColumnName;

                this.DisplayPreview();
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        /// <summary>
        /// Calculates the dataset and shows it in the preview pane.
        /// </summary>
        private void DisplayPreview()
        {
            // With no loader there is nothing to preview, and the OK button is not disabled.
            if (this.GetDatasetLoader() == null)
            {
                return;
            }

            try
            {
                // OK stays disabled until RefreshComplete fires, so a value cannot be accepted
                // from a preview that is still loading.
                this.OkButton.IsEnabled = false;

                WpfUtil.SetVisibility(false, this.ErrorView);
                WpfUtil.SetVisibility(true, this.LoadingPanel);

                // Errors the panel raises later arrive through DatasetException; only synchronous
                // failures reach the catch below.
                this.LoadingPanel.CalculateAndSetDataset(this.Value, this.GetDatasetLoader(), this.ColumnName, this.GetColumnFormat());
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message);
            }
        }

        private void LoadingPanel_ValueAccepted(object sender, EventArgs e)
        {
            try
            {
                this.AcceptValue();
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void LoadingPanel_RefreshComplete(object sender, EventArgs e)
        {
            this.OkButton.IsEnabled = true;
        }

        private void LoadingPanel_DatasetException(object sender, FormatChangedEventArgs e)
        {
            this.ShowMessage(e.Value);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AcceptValue();
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Displays a message in place of the preview pane.
        /// </summary>
        /// <param name="info">The message to display; the message prefix, if any, is put in front of it.</param>
        private void ShowMessage(string info)
        {
            // A null or empty prefix leaves the message unchanged. Otherwise the result is
            // "prefix. message", for example "Step 3" and "Bad date" give "Step 3. Bad date".
            if (!string.IsNullOrEmpty(this.GetMessagePrefix()))
            {
                info = this.GetMessagePrefix() + ". " + info;
            }

            this.ErrorView.Text = info;

            WpfUtil.SetVisibility(true, this.ErrorView);
            WpfUtil.SetVisibility(false, this.LoadingPanel);

            // OK stays disabled after an error until a later refresh completes.
            this.OkButton.IsEnabled = false;
        }

        /// <summary>
        /// Takes the value from the preview pane and closes the dialog as accepted.
        /// </summary>
        private void AcceptValue()
        {
            // The accepted value is taken from the panel rather than the field, because the panel
            // holds the edited value.
            this.Value = this.LoadingPanel.Value;

            // Setting DialogResult on a modal window closes it, which also runs OnClosing.
            this.DialogResult = true;
        }

        /// <summary>
        /// Opens a modal <see cref="CellEditorWindow"/> and returns the edited value by reference in <paramref name="value"/>.
        /// </summary>
        /// <param name="getDatasetCallback">A function that calculates and returns the preview dataset.</param>
        /// <param name="disposeDatasetCallback">An action run when the dialog is closing. Can be <b>null</b>.</param>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="value">The initial value. Updated by reference if the user clicks "OK".</param>
        /// <param name="columnFormat">The column's current format.</param>
        /// <param name="owner">The window that owns this dialog.</param>
        /// <param name="remarks">Text put in front of every message the dialog displays.</param>
        /// <returns>True if the user accepted the value.</returns>
        public static bool EditCell(Func<Task<Dataset>> getDatasetCallback, Action disposeDatasetCallback, string columnName, ref Cell value,
            ColumnFormat columnFormat, Window owner, string remarks)
        {
            // The column name and value are set before ShowDialog, so OnLoaded can read them when
            // it builds the first preview.
            CellEditorWindow dialog = new CellEditorWindow { ColumnName = columnName, Value = value };

            dialog.SetDatasetLoader(getDatasetCallback);
            dialog.SetCompletionAction(disposeDatasetCallback);
            dialog.SetColumnFormat(columnFormat);
            dialog.Owner = owner;
            dialog.SetMessagePrefix(remarks);

            // ShowDialog returns false on cancel, so Value never throws here.
            bool okay = dialog.ShowDialog().Value;

            if (okay)
            {
                // The caller's value is overwritten only on OK; a cancelled dialog leaves it
                // unchanged.
                value = dialog.Value;
            }

            return okay;
        }

        #endregion
    }
}
