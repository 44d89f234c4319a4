/*
 * Modal editor for one expression string: ShowExpressionDialog fills the properties, shows the
 * window and returns the edited text on OK, else null. On load the column and parameter lists are
 * built and filtered. Picking an entry inserts a bracketed or braced reference into the expression
 * editor or the AI prompt, chosen by the _isAiPromptActive flag. A mode tab switches between
 * writing by hand, with a functions and operators panel, and generating through the AI prompt,
 * whose events lock and unlock editing and show one hint panel at a time. Layout sizes, panel
 * state and mode are read from configuration in the constructor and saved on close.
 */
using Morph.Ai;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Views;

namespace Morph.Expressions
{
    /// <summary>
    /// Interaction logic for ExpressionDialog.xaml
    /// </summary>
    internal partial class ExpressionDialog : DialogWindowBase
    {
        #region Public properties

        /// <summary>
        /// Used only in ParametersExceptCurrent mode, where AvailableParameterNames drops the
        /// parameter with exactly this name so an expression cannot list its own parameter.
        /// </summary>
        public string CurrentParameterName { get; set; } = string.Empty;

        /// <summary>
        /// Read in ShowColumnsAndParameters to show or hide the button that opens the parameters
        /// dialog.
        /// </summary>
        public bool AllowEditParameters { get; set; } = true;

        /// <summary>
        /// Starts as the localized default set in the constructor; ShowExpressionDialog replaces it
        /// only with a non-empty message. Shown when ColumnNames is null.
        /// </summary>
        public string NoColumnsMessage { get; set; } = string.Empty;

        #endregion

        #region Private members

        /// <summary>
        /// Decides where column and parameter picks are inserted: true sends them to the AI prompt,
        /// false to the expression editor. It is set when the prompt box gets focus or generate
        /// mode is animated in, and cleared when the editor gets focus or write mode is animated
        /// in.
        /// </summary>
        private bool _isAiPromptActive;
        /// <summary>
        /// Backing value for ShowFunctionsAndOperators; it survives mode switches so write mode
        /// restores the panel as the user left it.
        /// </summary>
        private bool _showFunctionsAndOperators;
        /// <summary>
        /// One client instance is shared by the prompt and feedback controls, so both use the same
        /// signature set in the constructor.
        /// </summary>
        private readonly MorphAiServiceClient _aiClient = new();

        #endregion

        #region Constructor

        public ExpressionDialog()
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            tsMode.AddItems(System.Enum.GetNames(typeof(ExpressionMode)));

            // The license signature is attached before either control receives the client.
            _aiClient.SetSignature(Morph.Licensing.LicenseManager.GetSignature());
            ctlAiPrompt.SetAiClient(_aiClient);
            ctlAiFeedback.SetAiClient(_aiClient);

            NoColumnsMessage = Localizer.Localize(this, "No columns.");

            #region Pass the file path of the current project to control ctlExpression.
            // When no project is open the editor gets an empty path instead of null.
            ctlExpression.SetDocumentPath(Global.Project != null ? Global.Project.FilePath : string.Empty);
            #endregion

            // The close button on the AI error panel reuses ctlAiError_CloseRequest, so dismissing
            // it also re-enables editing.
            ctlAiError.AddRowButton("Issues", 75, 10, HorizontalAlignment.Center, ctlAiError_CloseRequest);

            // Runs last, after the controls are wired; restoring the mode here happens before the
            // window is loaded, so any switch it causes is not animated. The properties set by
            // ShowExpressionDialog's initializer are assigned after this constructor returns.
            ReadSettings();
        }

        #endregion
        
        #region Public properties

        /// <summary>
        /// Normal shows both the column and parameter lists; any other value hides the columns and
        /// gives the parameters the whole area.
        /// </summary>
        public ExportScope ExpressionDialogMode { get; set; }

        /// <summary>
        /// When null, AvailableParameterNames falls back to the current module's parameter names.
        /// </summary>
        public IEnumerable<string> ParameterNames { get; set; }

        /// <summary>
        /// A null value shows NoColumnsMessage in place of the list; an empty collection gives an
        /// empty list instead.
        /// </summary>
        public IEnumerable<string> ColumnNames { get; set; }

        /// <summary>
        /// When set, it resolves each parameter name in ShowParameters in place of the module
        /// lookup; names it maps to null are left out of the list.
        /// </summary>
        public Func<string, ParameterBase> FindParameterCallback { get; set; }

        protected override bool HasMaximizeButton => true;

        #endregion

        #region UI events
        
        /// <summary>
        /// The lists are built here rather than in the constructor because ShowExpressionDialog
        /// sets ColumnNames, ParameterNames and the mode only after construction.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowColumnsAndParameters();

            ctlAiPrompt.SetFieldNames(AvailableParameterNames);
            ctlAiPrompt.SetFunctionNames(ColumnNames);

            ctlExpression.Refresh();
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps a fixed 635 pixels plus the splitter for the editor side. Example: window
            // width 1000 and splitter 5 give a column limit of 360.
            double maxWidth = e.NewSize.Width - colSplitter.ActualWidth - (30 + 605);
            colColumnsParameters.MaxWidth = maxWidth;

            // Lowering MaxWidth alone leaves a stored Width larger than the limit, so the width
            // itself is clamped as well.
            if (colColumnsParameters.ActualWidth > maxWidth)
            {
                colColumnsParameters.Width = new GridLength(maxWidth);
            }

            // The columns row may use all but 200 pixels of the window height; a window 600 high
            // limits it to 400.
            double maxHeight = e.NewSize.Height - 200;
            rowColumns.MaxHeight = maxHeight;

            if (rowColumns.ActualHeight > maxHeight)
            {
                rowColumns.Height = new GridLength(maxHeight);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing lets the restored window bounds and the grip control the size rather
            // than the content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            Icon = Global.ExpressionEditorIcon;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops any prompt generation still running before the settings are saved and the
            // window closes.
            ctlAiPrompt.CancelGeneration();

            // Settings are saved on every close, whether the dialog was accepted or cancelled.
            SaveSettings();
            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Either Ctrl key counts. Ctrl+Enter accepts the dialog from anywhere, and marking the
            // event handled stops the key from travelling on to the focused editor.
            bool modifierIsDown = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);

            if (e.Key == Key.Return & modifierIsDown)
            {
                e.Handled = true;
                Accept();
            }
        }

        #endregion

        #region ColumnsParameters area

        private void ShowColumnsAndParameters()
        {
            // In non-Normal modes the column panel and its splitter are hidden, the columns row is
            // collapsed to zero height and the parameters row is made star-sized so it fills the
            // freed space.
            if (ExpressionDialogMode == ExportScope.Normal)
            {
                WpfUtil.SetVisibility(true, pnlColumns);
                ShowColumns();
            }
            else
            {
                WpfUtil.SetVisibility(false, pnlColumns, splitterColumnsParameters);

                rowColumns.Height = new GridLength(0);
                rowColumns.MinHeight = 0;

                rowColumnsParametersSplitter.Height = new GridLength(0);
                rowParameters.Height = new GridLength(1, GridUnitType.Star);
            }

            WpfUtil.SetVisibility(AllowEditParameters, btnParameters);

            // Parameters are shown in every mode; the filter is reset so both lists start
            // unfiltered.
            ShowParameters();
            ctlFilter.Text = string.Empty;
        }

        private void ShowColumns()
        {
            if (ColumnNames != null)
            {
                IEnumerable<string> filteredColumns;

                if (string.IsNullOrEmpty(ctlFilter.Text))
                {
                    filteredColumns = ColumnNames;
                }
                else
                {
                    // Matching is a case-insensitive substring test in the current culture, so
                    // filter "id" matches "OrderId" and "ID".
                    filteredColumns = ColumnNames
                        .Where(obj => obj.Contains(ctlFilter.Text, StringComparison.CurrentCultureIgnoreCase))
                        .OrderBy(b => b);
                }

                // Both branches are sorted alphabetically here before the items are created.
                ctlColumns.SetItems(
                    filteredColumns.OrderBy(b => b)
                        .Select(b => new HyperlinkSelectorItem(b)));
            }
            else
            {
                // The message tile replaces the border's child and is capped at the border's
                // current width so the text wraps inside it.
                bdrColumns.Child = new ImageTile
                {
                    Text = NoColumnsMessage,
                    MaxWidth = bdrColumns.ActualWidth
                };
            }
        }

        private void ShowParameters()
        {
            // Parameters keep the order of AvailableParameterNames and are not sorted, unlike
            // columns.
            if (!AvailableParameterNames.IsEnumerableNullOrEmpty())
            {
                var parameters = new List<HyperlinkSelectorItem>();
                IEnumerable<string> filteredParameterNames;

                if (string.IsNullOrEmpty(ctlFilter.Text))
                {
                    filteredParameterNames = AvailableParameterNames;
                }
                else
                {
                    filteredParameterNames = AvailableParameterNames
                        .Where(obj => obj.Contains(ctlFilter.Text, StringComparison.CurrentCultureIgnoreCase));
                }

                foreach (string name in filteredParameterNames)
                {
                    // The callback takes precedence over the module's parameter collection; names
                    // that resolve to null are skipped.
                    ParameterBase parameter = FindParameterCallback != null ? FindParameterCallback(name) : Global.Module.Parameters.FindByName(name);

                    if (parameter != null)
                    {
                        // Each item carries the parameter's type image and description for
                        // display.
                        parameters.Add(new HyperlinkSelectorItem(name, ParameterComboBoxItem.GetParameterImage(parameter), null, parameter.Description ?? null));
                    }
                }

                ctlParameters.SetItems(parameters);
            }
            else
            {
                // An empty or null name set clears the list instead of building an empty one.
                ctlParameters.ClearItems();
            }
        }

        #region UI events
        private void tsMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // IsLoaded is false while ReadSettings restores the mode in the constructor, so that
            // switch happens instantly; switches made by the user after loading are animated.
            SwitchMode(IsLoaded);
        }

        private void lnkTutorial_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenExpressionsTutorial();
        }

        private void ctlFilter_TextChanged(object sender, global::System.Windows.Controls.TextChangedEventArgs e)
        {
            // The empty-result messages are set before the lists are refilled. The parameters
            // message is given only when parameters exist at all, so an empty parameter set shows
            // no "no match" text.
            if (!string.IsNullOrEmpty(ctlFilter.Text))
            {
                ctlColumns.SetFilterText("No columns with this name.");

                ctlParameters.SetFilterText(!AvailableParameterNames.IsEnumerableNullOrEmpty()
                                          ? "No parameters with this name."
                                          : string.Empty);
            }
            else
            {
                ctlColumns.SetFilterText(string.Empty);
                ctlParameters.SetFilterText(string.Empty);
            }

            ShowColumns();
            ShowParameters();
        }

        private void btnParameters_Click(object sender, RoutedEventArgs e)
        {
            // The change handler is attached only for the call to the parameters dialog, so
            // parameter edits made there refresh this list, and it is detached after the call
            // returns.
            ModelParameterUpdater.GetInstance().AddChangeHandler(new EventHandler(parameters_Changed));

            ParametersDialog.ShowParametersDialog(null);

            ModelParameterUpdater.GetInstance().RemoveChangeHandler(new EventHandler(parameters_Changed));
        }

        private void parameters_Changed(object sender, EventArgs e)
        {
            // Clearing the filter first makes the refreshed list show every parameter, including
            // newly added ones.
            ctlFilter.Text = string.Empty;
            ShowParameters();
        }

        private void ctlColumns_SelectionChanged(object sender, ObjectEventArgs e)
        {
            // Columns are inserted wrapped by StringUtil.InBrackets, parameters by InCurlyBraces,
            // so the two kinds of reference stay distinct in the expression text.
            string name = StringUtil.InBrackets(e.Object.ToString());

            if (_isAiPromptActive)
            {
                ctlAiPrompt.InsertText(name);
            }
            else
            {
                ctlExpression.InsertIntoEditor(name);
            }
        }

        private void ctlParameters_SelectionChanged(object sender, ObjectEventArgs e)
        {
            string str = StringUtil.InCurlyBraces(e.Object.ToString());

            if (_isAiPromptActive)
            {
                ctlAiPrompt.InsertText(str);
            }
            else
            {
                ctlExpression.InsertIntoEditor(str);
            }
        }
        #endregion

        #endregion

        #region Mode area && UI events

        private void ctlExpand_Expanded(object sender, EventArgs e)
        {
            ShowFunctionsAndOperators = true;
        }

        private void ctlExpand_Collapsed(object sender, EventArgs e)
        {
            ShowFunctionsAndOperators = false;
        }

        private void ctlExpression_ExpressionChanged(object sender, EventArgs e)
        {
            // Any edit to the expression hides the AI feedback panel, since the feedback refers to
            // the generated text.
            WpfUtil.SetVisibility(false, ctlAiFeedback);
        }

        private void ctlExpression_OperationException(object sender, ExceptionEventArgs2 e)
        {
            DialogWindowBase.ReportError(e.GetException(), e.GetDetails());
        }

        private void ctlExpression_TextEditorFocused(object sender, EventArgs e)
        {
            _isAiPromptActive = false;
        }

        private void pnlFunctionsOperators_InsertFunctionRequest(object sender, StringEventArgs e)
        {
            ctlExpression.InsertIntoEditor(e.Value);
        }

        private void pnlFunctionsOperators_InsertOperatorRequest(object sender, StringEventArgs e)
        {
            // Operators go through ApplyInput rather than InsertIntoEditor, unlike functions.
            ctlExpression.ApplyInput(e.Value);
        }

        private void ctlAiPrompt_ExpressionGenerationStarted(object sender, EventArgs e)
        {
            // All three AI hint panels are hidden and the editor is locked while generation runs,
            // so the user cannot edit text that is about to be replaced.
            WpfUtil.SetVisibility(false, ctlAiFailure, ctlAiError, ctlAiFeedback);
            ctlExpression.DisableEditing();
        }

        private void ctlAiPrompt_ExpressionGenerated(object sender, StringEventArgs e)
        {
            // The generated text replaces the whole expression, and Refresh redraws the editor
            // before the feedback panel is shown and editing is unlocked.
            ctlExpression.Expression = e.Value;
            ctlExpression.Refresh();

            WpfUtil.SetVisibility(false, ctlAiFailure);
            WpfUtil.SetVisibility(true, ctlAiFeedback);

            ctlExpression.EnableEditing();
        }

        private void ctlAiPrompt_ExpressionGenerationFailed(object sender, StringEventArgs e)
        {
            // Editing stays disabled after a failure until the failure panel is closed through
            // ctlAiFailure_CloseRequest.
            ctlAiFailure.SetHintText(e.Value);
            WpfUtil.SetVisibility(false, ctlAiFeedback, ctlAiError);
            WpfUtil.SetVisibility(true, ctlAiFailure);

            ctlExpression.DisableEditing();
        }

        private void ctlAiPrompt_OperationException(object sender, ErrorEventArgs2 e)
        {
            // Only the exception message is shown; editing stays locked until the error panel is
            // closed.
            ctlAiError.OnTextChanged(e.GetException().Message);
            WpfUtil.SetVisibility(false, ctlAiFeedback, ctlAiFailure);
            WpfUtil.SetVisibility(true, ctlAiError);

            ctlExpression.DisableEditing();
        }

        private void ctlAiPrompt_TextBoxFocused(object sender, EventArgs e)
        {
            _isAiPromptActive = true;
        }

        private void ctlAiFailure_CloseRequest(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, ctlAiFailure);
            ctlExpression.EnableEditing();
        }

        private void ctlAiError_CloseRequest(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(false, ctlAiError);
            ctlExpression.EnableEditing();
        }

        private void ctlAiFeedback_CloseRequest(object sender, EventArgs e)
        {
            // Closing feedback does not touch editing, which is already enabled after a successful
            // generation.
            WpfUtil.SetVisibility(false, ctlAiFeedback);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }
        #endregion
        
        #region Public methods

        /// <summary>
        /// No copy is kept by the dialog; the value lives only in the editor control.
        /// </summary>
        public string Expression
        {
            get => ctlExpression.Expression;
            set => ctlExpression.Expression = value;
        }

        public string ExpressionTitle
        {
            get => ctlExpression.GetValueText();
            set => ctlExpression.SetLabel(value);
        }
        #endregion

        #region Private methods

        private void Accept()
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and
            // ShowExpressionDialog then returns the expression.
            DialogResult = true;
        }

        private IEnumerable<string> AvailableParameterNames
        {
            get
            {
                // Evaluated lazily on every access, so changes to ParameterNames or the module's
                // parameters show up on the next refresh.
                IEnumerable<string> parameterNames = ParameterNames ?? Global.Module.Parameters.Names;

                if (ExpressionDialogMode == ExportScope.ParametersExceptCurrent)
                {
                    // Example: names "a", "b" and " " with current name "a" leave only "b"; the
                    // comparison is exact and case-sensitive.
                    parameterNames = parameterNames.Where(paramName => !string.IsNullOrWhiteSpace(paramName) && paramName != CurrentParameterName);
                }

                return parameterNames;
            }
        }

        private ExpressionMode ExpressionMode
        {
            // The tab strip's selected index is cast directly to the enum, so index 1 means the
            // enum's second member.
            get => (ExpressionMode)tsMode.SelectedIndex;
            set
            {
                // Writing only on a change avoids raising a selection change, and a mode switch,
                // when the restored mode is already selected.
                if (((int)value != tsMode.SelectedIndex))
                    tsMode.SelectedIndex = (int)value;
            }
        }

        private bool ShowFunctionsAndOperators
        {
            get => _showFunctionsAndOperators;
            set
            {
                // Keeps the panel's visibility, the expander's state and its bottom border in
                // step; the 1-pixel bottom border is drawn only while the panel is shown.
                _showFunctionsAndOperators = value;
                WpfUtil.SetVisibility(value, pnlFunctionsOperators);
                ctlExpand.SetExpanded(value);
                ctlExpand.BorderThickness = value ? new Thickness(0, 0, 0, 1) : new Thickness(0);
            }
        }

        public string ColumnsParametersAreaWidth
        {
            get
            {
                // The width is stored as a string through ConfigurationUtil so it can be saved
                // with the other dialog settings and parsed back by the setter.
                return ConfigurationUtil.GridLengthToString(colColumnsParameters.Width);
            }
            set
            {
                ConfigurationUtil.SetGridLengthFromString(value, gridLength => colColumnsParameters.Width = gridLength);
            }
        }

        public string ParametersAreaHeight
        {
            get
            {
                return ConfigurationUtil.GridLengthToString(rowParameters.Height);
            }
            set
            {
                ConfigurationUtil.SetGridLengthFromString(value, gridLength => rowParameters.Height = gridLength);
            }
        }

        public bool HasErrorOrFailure => ctlAiFailure.Visibility == Visibility.Visible;

        private void SwitchMode(bool withAnimation)
        {
            switch (ExpressionMode)
            {
                case ExpressionMode.GenerateExpression:
                    // The non-animated path is taken before the window is loaded, for example when
                    // settings are restored, and swaps visibility at once without touching focus
                    // or _isAiPromptActive.
                    if (withAnimation)
                    {
                        SwitchToGenerateExpressionModeWithAnimation();
                    }
                    else
                    {
                        WpfUtil.SetVisibility(false, ctlExpand, pnlFunctionsOperators);
                        WpfUtil.SetVisibility(true, ctlAiPrompt);
                    }
                    break;

                case ExpressionMode.WriteExpression:
                    if (withAnimation)
                    {
                        SwitchToWriteExpressionModeWithAnimation();
                    }
                    else
                    {
                        WpfUtil.SetVisibility(false, ctlAiPrompt, ctlAiError, ctlAiFailure, ctlAiFeedback);
                        // The functions panel is shown only if it was expanded, while the expander
                        // itself always returns.
                        WpfUtil.SetVisibility(ShowFunctionsAndOperators, pnlFunctionsOperators);
                        WpfUtil.SetVisibility(true, ctlExpand);
                    }
                    break;
            }
        }

        private void SwitchToGenerateExpressionModeWithAnimation()
        {
            // Show animated: full-height AI Prompt.

            ctlAiPrompt.Height = 1;
            // Hidden, unlike Collapsed, keeps the prompt in layout, so its growing height pushes
            // the other content while it stays invisible until the storyboard completes.
            ctlAiPrompt.Visibility = Visibility.Hidden;

            WpfUtil.SetVisibility(false, ctlExpand, pnlFunctionsOperators);

            var duration = TimeSpan.FromMilliseconds(200);

            // The prompt's height grows from 1 to 250 pixels over 200 milliseconds.
            var collapse = new DoubleAnimation { From = 1, To = 250, Duration = duration };
            Storyboard.SetTargetProperty(collapse, new PropertyPath(HeightProperty));
            Storyboard.SetTarget(collapse, ctlAiPrompt);

            var storyboard = new Storyboard { Duration = duration };
            storyboard.Children.Add(collapse);

            storyboard.Completed += delegate
            {
                WpfUtil.SetVisibility(true, ctlAiPrompt);
            };

            // SnapshotAndReplace lets a quick switch back take over from the current height
            // instead of stacking a second animation.
            BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace, true);

            // The flag and focus are set at once, without waiting for the animation, so picks made
            // right away go to the prompt.
            _isAiPromptActive = true;
            ctlAiPrompt.FocusEditor();
        }

        private void SwitchToWriteExpressionModeWithAnimation()
        {
            ctlAiPrompt.Visibility = Visibility.Hidden;
            WpfUtil.SetVisibility(false, pnlFunctionsOperators);
            WpfUtil.SetVisibility(false, ctlAiError, ctlAiFailure, ctlAiFeedback);

            var duration = TimeSpan.FromMilliseconds(200);

            // The reverse animation shrinks the prompt from 250 to 1 pixel; the expander and
            // functions panel come back only when it completes.
            var collapse = new DoubleAnimation { From = 250, To = 1, Duration = duration };
            Storyboard.SetTargetProperty(collapse, new PropertyPath(HeightProperty));
            Storyboard.SetTarget(collapse, ctlAiPrompt);

            var storyboard = new Storyboard { Duration = duration };
            storyboard.Children.Add(collapse);

            storyboard.Completed += delegate
            {
                WpfUtil.SetVisibility(false, ctlAiPrompt);
                WpfUtil.SetVisibility(ShowFunctionsAndOperators, pnlFunctionsOperators);
                WpfUtil.SetVisibility(true, ctlExpand);
            };

            BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace, true);

            _isAiPromptActive = false;
            // Refreshes the editor so it redraws after the prompt area shrinks.
            ctlExpression.Refresh();
        }

        #region Static utility methods

        private void ReadSettings()
        {
            AutoSaveSettings config = Global.Configuration.ExpressionDialogConfiguration;
            // Each value read here pairs with a setter of the same configuration entry in
            // SaveSettings; changing one side without the other breaks the round trip.
            ConfigurationUtil.ReadWindowLocationAndSize(this, config.GetWindowBounds());

            // Restored before the mode so that a switch to write mode made here sees the saved
            // panel state.
            ShowFunctionsAndOperators = config.GetPromptOnRestore();
            ColumnsParametersAreaWidth = config.GetCustomFolder();
            ParametersAreaHeight = config.GetBackupFolder();
            // Setting the mode can raise the tab strip's change event and run SwitchMode without
            // animation.
            ExpressionMode = config.GetSaveMode();
        }

        private void SaveSettings()
        {
            AutoSaveSettings config = Global.Configuration.ExpressionDialogConfiguration;
            ConfigurationUtil.SaveWindowLocationAndSize(this, config.GetWindowBounds());

            config.SetPromptOnRestore(ShowFunctionsAndOperators);
            config.SetCustomFolder(ColumnsParametersAreaWidth);
            config.SetBackupFolder(ParametersAreaHeight);
            config.SetSaveMode(ExpressionMode);
        }

        public static string ShowExpressionDialog(string expression,
                                                  IEnumerable<string> columnNames,
                                                  IEnumerable<string> parameterNames,
                                                  ExportScope mode = ExportScope.Normal,
                                                  string currentParameterName = "",
                                                  string expressionTitle = "",
                                                  string noColumnsMessage = "",
                                                  Func<string, ParameterBase> findParameterCallback = null,
                                                  bool allowEditParameters = true)
        {
            // The initializer runs after the constructor, so these values override nothing read
            // from settings; the lists are built from them only when the window loads.
            var dialog = new ExpressionDialog
            {
                Expression = expression,
                ColumnNames = columnNames,
                ParameterNames = parameterNames,
                ExpressionDialogMode = mode,
                CurrentParameterName = currentParameterName,
                ExpressionTitle = expressionTitle,
                FindParameterCallback = findParameterCallback,
                AllowEditParameters = allowEditParameters,
            };

            if (!string.IsNullOrEmpty(noColumnsMessage))
            {
                dialog.NoColumnsMessage = noColumnsMessage;
            }

            // ShowDialog returns true only through Accept; closing or cancelling yields null
            // rather than the unchanged expression.
            if (dialog.ShowDialog() == true)
            {
                return dialog.Expression;
            }

            return null;
        }
        #endregion
    }

    #endregion
}
