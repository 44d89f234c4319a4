/*
 * Runs a resizable modal editor for text that may contain parameter references, with a list of the
 * provider's parameters beside it. ShowParameterizedTextDialog builds the window, which reads its
 * saved layout in the constructor, and then assigns the initial text, the parameter provider and
 * an optional substitution callback. On Loaded the parameter list is filled and the undo history
 * is cleared. Clicking a parameter, or a file, folder or project path menu entry, inserts text at
 * the caret through Insert. Selecting the second entry of rsEditView shows a read-only preview
 * with parameter values filled in, while the editable text is kept in _text, so OK returns the
 * editable text rather than the preview.
 */
namespace Morph.Parameters
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.Wpf.Common.Utils;
    using Views;

    internal partial class ParameterizedTextDialog : DialogWindowBase
    {
        #region private fields

        /// <summary>
        /// Holds the editable text while preview mode shows the substituted version. Text returns
        /// it in preview mode, and switching back to edit mode restores it into ctlText.
        /// </summary>
        private string _text = string.Empty;

        #endregion private fields

        #region public constructors

        public ParameterizedTextDialog ()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to colParameters and chkWrapLines,
            // which exist only once the XAML is loaded; the caller's object initializer assigns
            // Text and the provider afterwards.
            ReadSettings();
        }

        #endregion public constructors

        #region public properties
        
        /// <summary>
        /// Source of the parameter list shown beside the text. It is set only by
        /// ShowParameterizedTextDialog, which falls back to ModelParameterUpdater's instance when
        /// the caller passes none.
        /// </summary>
        public ParameterEditorBase ParametersProvider { get; private set; }

        /// <summary>
        /// When set, it is used instead of ParameterCollection.InsertInText to build the preview
        /// text.
        /// </summary>
        public Func<string, string> InsertParametersCallback { get; private set; }

        #endregion  public properties

        #region protected properties

        protected override bool HasMaximizeButton => true;

        #endregion protected properties

        #region Private Event Handlers

        private void window_Loaded (object sender, RoutedEventArgs e)
        {
            this.ApplyStyles<System.Windows.Controls.Button>("BtnOK", new[] { "BtnOKLabel" });
            this.ApplyStyles<FacetMenuHost>("BtnOK", Array.Empty<string>());
            InitializeInsertMenu();
            ShowParameters();
            // Clearing undo here makes the text assigned by ShowParameterizedTextDialog the
            // starting point for undo.
            ctlText.ResetUndoHistory();
        }

        private void window_SizeChanged (object sender, SizeChangedEventArgs e)
        {
            // Widest the parameters column may be while still leaving the text column its minimum
            // width; e.g. window 800, splitter 5, text minimum 300 and margins 5 and 10 give
            // 800-5-300-5-10 = 480.
            double maxParametersPartWidth 
                = e.NewSize.Width - colSplitter.ActualWidth - colText.MinWidth - bdrText.Margin.Right - ctlParameters.Margin.Left;
            colParameters.MaxWidth = maxParametersPartWidth;
            
            // The column is shrunk only when the window has become too narrow for its current
            // width: with the numbers above, a 520-wide column triggers this because 800 <
            // 520+5+300, and it is set to 480.
            if (e.NewSize.Width < colParameters.ActualWidth + colSplitter.ActualWidth + colText.MinWidth)
            {
                colParameters.Width = new GridLength(maxParametersPartWidth);
            }
        }

        protected override void OnInitialized (EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing lets the window keep the size it is given instead of fitting its
            // content.
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing (CancelEventArgs e)
        {
            // Settings are written before base.OnClosing, so they are saved even if a Closing
            // handler later cancels the close.
            SaveSettings();
            base.OnClosing(e);
        }

        #endregion Private Event Handlers

        #region Event Handlers

        #region Parameters

        /// <summary>
        /// Rebuilds the parameter list from the provider's current collection; a missing provider
        /// or collection empties the list.
        /// </summary>
        private void ShowParameters ()
        {
            if (Parameters != null)
            {
                var items = new System.Collections.Generic.List<HyperlinkSelectorItem>();
                foreach (ParameterBase parameter in Parameters)
                {
                    // Each entry carries the parameter's name, its type image and its description.
                    items.Add(new HyperlinkSelectorItem(parameter.Name, ParameterComboBoxItem.GetParameterImage(parameter), null,
                        parameter.Description));
                }
                ctlParameters.SetItems(items);
            }
            else
            {
                ctlParameters.ClearItems();
            }
        }

        private void btnParameters_Click (object sender, RoutedEventArgs e)
        {
            // The change handler is attached only while the modal ParametersDialog is open, so
            // edits made there refresh this list, and it is detached once the dialog returns.
            ParametersProvider.AddChangeHandler(parameters_Changed);
            ParametersDialog.ShowParametersDialog(ParametersProvider);
            ParametersProvider.RemoveChangeHandler(parameters_Changed);
        }

        private void parameters_Changed (object sender, EventArgs e)
        {
            ShowParameters();
        }

        private void ctlParameters_SelectionChanged (object sender, CSContracts.ObjectEventArgs e)
        {
            // Insertion is skipped in preview mode, where the text is read-only and is replaced by
            // _text on returning to edit mode.
            if (!IsPreviewMode)
            {
                // The selected item's text is wrapped by StringUtil.InCurlyBraces to form the
                // reference inserted at the caret.
                Insert(StringUtil.InCurlyBraces(e.Object.ToString()));
            }
        }

        #endregion Parameters

        #region Text

        private void chkWrapLines_CheckedUnchecked (object sender, RoutedEventArgs e)
        {
            ctlText.WrapLines = WrapLines; 
        }

        private void rsEditView_SelectionChanged (object sender, Morph.CSContracts.StringEventArgs e)
        {
            try
            {
                if (IsPreviewMode)
                {
                    // Saves the editable text before ctlText is overwritten with the preview.
                    _text = ctlText.Text;
                    if (Parameters != null)
                    {
                        // InsertParametersCallback takes precedence; otherwise InsertInText runs
                        // with ignoreMissingParams set. Without parameters the preview shows the
                        // stored text unchanged, but still read-only.
                        ctlText.Text = InsertParametersCallback == null ? Parameters.InsertInText(_text, ignoreMissingParams : true)
                            : InsertParametersCallback(_text);	
                    }
                    ctlText.SetReadOnly(true);
                }
                else
                {
                    // Restores the editable text and discards the preview.
                    ctlText.Text = _text;
                    ctlText.SetReadOnly(false);
                }
                // The insert button is usable only in edit mode.
                Morph.Wpf.Common.Utils.WpfUtil.EnableControls(!IsPreviewMode, btnInsert);
            }
            catch (Exception ex)
            {
                // Any failure while building the preview is shown in an exception dialog owned by
                // this window.
                ExceptionDialog.ShowException(ex, this);
            }
        }

        private void ctlText_OperationException (object sender, ExceptionEventArgs2 e)
        {
            ReportError(e.GetException(), e.GetDetails());
        }

        #endregion Text

        private void btnOK_Click (object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion Event Handlers

        #region Private Properties

        /// <summary>
        /// Index 1 of rsEditView is the preview; any other index counts as edit mode.
        /// </summary>
        private bool IsPreviewMode => rsEditView.SelectedIndex == 1;

        #endregion Private Properties

        #region Public Properties

        public bool WrapLines
        {
            // IsChecked.Value throws InvalidOperationException if the check box ever holds null.
            get => chkWrapLines.IsChecked.Value;
            set => chkWrapLines.IsChecked = value;
        }

        public string Text
        {
            get
            { 
                // In preview mode ctlText holds the substituted text, so the saved editable text
                // is returned instead.
                return IsPreviewMode ? _text : ctlText.Text;
            }
            set
            {
                // The setter writes ctlText directly, even in preview mode.
                ctlText.Text = value;
            }   
        }

        public string ParametersAreaWidth
        {
            // The width is converted to a string through ConfigurationUtil so it can be stored in
            // the configuration and restored.
            get => ConfigurationUtil.GridLengthToString(colParameters.Width);
            set 
            {
                ConfigurationUtil.SetGridLengthFromString(value, gridLength => colParameters.Width = gridLength); 
            }
        }

        #endregion Public Properties
        
        #region Private Properties

        /// <summary>
        /// Empty when no project is open, which disables the project path menu entry.
        /// </summary>
        private string ProjectFilePath => Global.Project == null ? string.Empty : Global.Project.FilePath;

        /// <summary>
        /// Queried from the provider on every access, so it reflects edits made in
        /// ParametersDialog; it is null when no provider is set.
        /// </summary>
        public CSContracts.Parameters.ParameterCollection? Parameters => ParametersProvider?.GetParameters();

        #endregion Private Properties
        
        #region Private Methods

        private void InitializeInsertMenu ()
        {
            mnuInsertProjectPath.IsEnabled = !string.IsNullOrEmpty(ProjectFilePath);
        }

        private void mnuInsertFilePath_Click (object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a non-empty path is inserted, so cancelling the open-file dialog inserts
                // nothing.
                string? path = FileDialogService.ShowOpenFile(LocalizeText("OpenFileDialogTitle"), null, 
                    "All", null, true, this);                
                if (!string.IsNullOrEmpty(path))
                {
                    Insert(path);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void mnuInsertFolderPath_Click (object sender, RoutedEventArgs e)
        {
            try
            {
                string? path = FileDialogService.ShowFolderBrowser(LocalizeText("SelectFolderDialogTitle"), string.Empty, this);
                if (! string.IsNullOrEmpty(path))
                {
                    Insert(path);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void mnuInsertProjectPath_Click (object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked again at click time because the menu state was set only once, on Loaded.
                if (!string.IsNullOrEmpty(ProjectFilePath))
                {
                    Insert(ProjectFilePath);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void Insert (string text)
        {
            try
            {
                ctlText.InsertText(text);
                // Each insertion becomes the new starting point for undo, like the initial text on
                // Loaded.
                ctlText.ResetUndoHistory();
            }
            catch (Exception ex)
            {
                // Failures are reported through ReportError instead of propagating to the menu or
                // list handler that called Insert.
                ReportError(ex, null);
            }
        }

        private void ReadSettings()
        {
            var c = Global.Configuration.ParameterizedTextDialogConfiguration;
            ConfigurationUtil.ReadWindowLocationAndSize(this, c.GetLocation());
            // The parameters column width is read from the GetTitle entry and the wrap setting
            // from GetMaximized; SaveSettings writes the same pairs back.
            ParametersAreaWidth = c.GetTitle();
            WrapLines = c.GetMaximized();
        }

        private void SaveSettings()
        {
            var c = Global.Configuration.ParameterizedTextDialogConfiguration;
            // Uses the same location key as ReadSettings so the window layout round-trips.
            ConfigurationUtil.SaveWindowLocationAndSize(this, c.GetLocation());
            c.SetTitle(ParametersAreaWidth);
            c.SetMaximized(WrapLines);
        }
        
        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Opens the parametrized text dialog.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="parametersProvider">The provider of the parameters collection.</param>
        /// <param name="insertParametersCallback">Optional callback that fills the parameter values into the text.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>The edited text, or null if the dialog was cancelled.</returns>
        public static string? ShowParameterizedTextDialog (string text, ParameterEditorBase? parametersProvider = default,
            Func<string, string>? insertParametersCallback = default, Window? owner = default)
        {
            // A missing provider falls back to the shared ModelParameterUpdater instance.
            parametersProvider ??= ModelParameterUpdater.GetInstance();
            // These properties are assigned after the constructor has read the saved settings and
            // before Loaded runs.
            var dialog = new ParameterizedTextDialog()
            {
                Text = text,
                ParametersProvider = parametersProvider,
                InsertParametersCallback = insertParametersCallback,
                Owner = owner
            };
            // The edited text is returned only on OK; closing any other way returns null.
            return dialog.ShowDialog() == true ? dialog.Text : default;
        }

        #endregion Internal Methods
    }
}
