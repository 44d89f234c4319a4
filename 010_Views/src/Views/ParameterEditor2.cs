/*
 * A WPF user control that edits a TypifiedText, a value that is either free text, a list item, a
 * parameter name or a first-value column choice, with a selector button to switch among these
 * modes. All inputs for the value share one grid cell, and ShowHideInputControls and
 * ShowHideTextInputs decide which one is visible from the current mode and the HelperKind set
 * through SetParameterKind. Each mode keeps its own cached string, so switching back to a mode
 * restores its last value, and UpdateObjectModel copies the active mode's cache into the loaded
 * TypifiedText object. Edits reach listeners through ValueChanged, which can be debounced, while
 * mode switches raise Changed instead. Many members do nothing until LoadTypifiedText, reached
 * through the TypifiedText dependency property, has loaded a value.
 */
namespace Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Parameters;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    internal class ParameterEditor2 : UserControl
    {
        /// <summary>
        /// Padding for the single-line layout of the value box; UpdateHeight swaps it with
        /// MultilinePadding when the box becomes multiline.
        /// </summary>
        private static readonly Thickness SingleLinePadding = new Thickness(0, 3, 0, 3);

        private static readonly Thickness MultilinePadding = new Thickness(0);

        /// <summary>
        /// When false, ValidateValue accepts any loaded value without checking the inputs.
        /// </summary>
        private bool validationEnabled;

        /// <summary>
        /// When true every text change is pushed to the model; when false text is pushed only on
        /// Enter, focus loss, completion or a path change.
        /// </summary>
        private bool liveUpdate = true;

        private string title;

        /// <summary>
        /// Pattern handed to the item picker window along with the title; starts from a resource
        /// string.
        /// </summary>
        private string pattern = ResourceStrings.ResolveString(548574396);

        /// <summary>
        /// Loads the picker's items asynchronously as either an item sequence or an exception;
        /// BtnPick_Click does nothing while this is null.
        /// </summary>
        private Func<Task<Tuple<IEnumerable, Exception>>> dataLoader;

        private Action pickAction;

        private Action clearAction;

        private readonly Grid container;

        /// <summary>
        /// Chooses the mode; its selected option is matched back to a mode by its display text.
        /// </summary>
        private readonly SelectionOptionControl btnValueType;

        private readonly ActionTextBox txtValue;

        private readonly PathTextBox txtFolderPath;

        private readonly FilePathTextBox txtFilePath;

        private readonly ParameterComboBox cbParameters;

        /// <summary>
        /// Shared by List and FirstValue modes; which cache a selection updates depends on the
        /// current mode.
        /// </summary>
        private readonly MissableItemComboBox cbValues;

        private readonly Button btnPick;

        private readonly IconImageButton btnAction;

        private IEnumerable<string> listValues;

        private IEnumerable<string> filterValues;

        /// <summary>
        /// Decides which text box and helper button appear in Text mode.
        /// </summary>
        private HelperKind paramKind;

        private bool allowInvoke;

        /// <summary>
        /// Per-mode caches: textValue, listValue, parameterValue and filterValue each keep the last
        /// value of their mode so that switching back to it restores that value.
        /// </summary>
        private string textValue = string.Empty;

        private string listValue = string.Empty;

        private string parameterValue = string.Empty;

        private string filterValue = string.Empty;

        /// <summary>
        /// Which modes the selector offers; changed only through the Show and Hide option methods.
        /// </summary>
        private bool showTextOption = true;

        private bool showParameterOption = true;

        private bool showListOption = true;

        private bool showFilterOption = true;

        private string listOptionText;

        private string textOptionText;

        private string parameterOptionText;

        private string filterOptionText;

        /// <summary>
        /// The loaded value; edits are written into this same object rather than assigned to the
        /// TypifiedText property again.
        /// </summary>
        private TypifiedText currentText;

        /// <summary>
        /// Lets a newer change cancel the pending delayed ValueChanged.
        /// </summary>
        private CancellationTokenSource debounceCts;

        /// <summary>
        /// Builds a three-column grid, a stretching column for the input and two auto-sized
        /// columns, then creates and wires every control.
        /// </summary>
        public ParameterEditor2()
        {
            this.container = new Grid();

            this.SetTitle(Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548574371)));

            WpfUtil.AddGridColumns(this.container, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);

            this.btnValueType = new SelectionOptionControl()
            {
                Width = 24,
                Height = 24,
                ToolTip = Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548617785)),
            };
            this.btnValueType.SelectionChanged += this.BtnValueType_SelectionChanged;

            WpfUtil.AddToGrid(this.btnValueType, this.container, 2, 0, 1, 1);

            this.txtValue = new ActionTextBox() { Height = 24 };
            this.txtValue.TextChanged += this.TextBox_TextChanged;
            this.txtValue.KeyDown += this.TextBox_KeyDown;
            this.txtValue.LostFocus += this.TextBox_LostFocus;
            this.txtValue.AddCompletedHandler(this.TxtValue_Completed);

            // The text boxes and combo boxes added below are placed in this same cell, and btnPick
            // shares a cell with btnAction, so only visibility decides which control is seen.
            WpfUtil.AddToGrid(this.txtValue, this.container, 0, 0, 1, 1);

            this.btnPick = global::ControlFactory.CreateTextButton(
                Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548620873)),
                Morph.CSContracts.Localization.Localizer.LocalizeDouble(ResourceStrings.ResolveString(548557157), 50.0),
                24.0,
                new Thickness(5, 0, 0, 0),
                null,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                this.BtnPick_Click);

            WpfUtil.AddToGrid(this.btnPick, this.container, 1, 0, 1, 1);

            this.btnAction = new IconImageButton() { Width = 24, Height = 24 };
            this.btnAction.Click += this.BtnAction_Click;

            WpfUtil.AddToGrid(this.btnAction, this.container, 1, 0, 1, 1);

            this.txtFilePath = new FilePathTextBox() { Height = 24 };
            this.txtFilePath.TextChanged += this.TextBox_TextChanged;
            this.txtFilePath.KeyDown += this.TextBox_KeyDown;
            this.txtFilePath.LostFocus += this.TextBox_LostFocus;
            this.txtFilePath.PathChanged += this.TxtFilePath_PathChanged;

            WpfUtil.AddToGrid(this.txtFilePath, this.container, 0, 0, 1, 1);

            this.txtFolderPath = new PathTextBox() { Height = 24 };
            this.txtFolderPath.TextChanged += this.TextBox_TextChanged;
            this.txtFolderPath.KeyDown += this.TextBox_KeyDown;
            this.txtFolderPath.LostFocus += this.TextBox_LostFocus;
            this.txtFolderPath.PathChanged += this.TxtFolderPath_PathChanged;

            WpfUtil.AddToGrid(this.txtFolderPath, this.container, 0, 0, 1, 1);

            this.cbParameters = new ParameterComboBox() { Height = 24 };
            this.cbParameters.SelectionChanged += this.CbParameters_SelectionChanged;

            WpfUtil.AddToGrid(this.cbParameters, this.container, 0, 0, 1, 1);

            this.cbValues = new MissableItemComboBox() { Height = 24 };
            this.cbValues.SelectionChanged += this.CbValues_SelectionChanged;
            this.cbValues.CommandButtonClick += this.CbValues_CommandButtonClick;

            WpfUtil.AddToGrid(this.cbValues, this.container, 0, 0, 1, 1);

            this.Content = this.container;
            // The option texts have to be set before UpdateOptionsText, which builds the
            // selector's items from them.
            this.filterOptionText = Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548617625));
            this.parameterOptionText = Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548616768));
            this.textOptionText = Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548639935));
            this.listOptionText = Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548554029));

            this.UpdateOptionsText();
        }

        /// <summary>
        /// Dependency property for allowing or not allowing multiline text in the value text box.
        /// </summary>
        public static readonly DependencyProperty AllowMultilineProperty =
            DependencyProperty.Register(
                ResourceStrings.ResolveString(548593776),
                typeof(bool),
                typeof(ParameterEditor2),
                new PropertyMetadata(false, AllowMultilinePropertyValueChange));

        /// <summary>
        /// Binds two-way by default; every new value passes through LoadTypifiedText via the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty TypifiedTextProperty =
            DependencyProperty.Register(
                ResourceStrings.ResolveString(548593691),
                typeof(TypifiedText),
                typeof(ParameterEditor2),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TypifiedTextPropertyChanged));

        /// <summary>
        /// Debounce delay in milliseconds handed to Task.Delay; the default of 0 raises
        /// ValueChanged immediately.
        /// </summary>
        public static readonly DependencyProperty OnValueChangedDebounceTimeProperty =
            DependencyProperty.Register(
                ResourceStrings.ResolveString(548593672),
                typeof(int),
                typeof(ParameterEditor2),
                new PropertyMetadata(0));

        /// <summary>
        /// Raised from DebounceValueChanged after an edit reaches the model.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raised when the user switches the value mode.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Forwards text from the values combo's command button.
        /// </summary>
        public event StringEventHandler StringChanged;

        public bool ValidationEnabled
        {
            get { return this.validationEnabled; }
            set { this.validationEnabled = value; }
        }

        public bool LiveUpdate
        {
            get { return this.liveUpdate; }
            set { this.liveUpdate = value; }
        }

        public string GetTitle()
        {
            return this.title;
        }

        public void SetTitle(string value)
        {
            this.title = value;
        }

        public string GetPattern()
        {
            return this.pattern;
        }

        public void SetPattern(string value)
        {
            this.pattern = value;
        }

        public Func<Task<Tuple<IEnumerable, Exception>>> GetDataLoader()
        {
            return this.dataLoader;
        }

        public void SetDataLoader(Func<Task<Tuple<IEnumerable, Exception>>> value)
        {
            this.dataLoader = value;
        }

        public Action GetPickAction()
        {
            return this.pickAction;
        }

        public void SetPickAction(Action value)
        {
            this.pickAction = value;
        }

        public Action GetClearAction()
        {
            return this.clearAction;
        }

        public void SetClearAction(Action value)
        {
            this.clearAction = value;
        }

        /// <summary>
        /// Maps the selected option text back to a mode and loads that mode's cache into the value.
        /// Example: after typing "abc" in Text mode, switching to List sets Value to listValue, and
        /// switching back sets it to "abc" again. Since matching is by text, two options with the
        /// same text resolve to the earlier branch. It raises Changed, not ValueChanged.
        /// </summary>
        private void BtnValueType_SelectionChanged(object sender, EventArgs e)
        {
            if (this.currentText != null && this.btnValueType != null)
            {
                if (this.btnValueType.SelectedOptionText == this.ListOptionText)
                {
                    this.currentText.Type = TypifiedTextType.List;
                    this.currentText.Value = this.listValue;
                }
                else if (this.btnValueType.SelectedOptionText == this.TextOptionText)
                {
                    this.currentText.Type = TypifiedTextType.Text;
                    this.currentText.Value = this.textValue;
                }
                else if (this.btnValueType.SelectedOptionText == this.GetParameterOptionText())
                {
                    this.currentText.Type = TypifiedTextType.Parameter;
                    this.currentText.Value = this.parameterValue;
                }
                else if (this.btnValueType.SelectedOptionText == this.GetFilterOptionText())
                {
                    this.currentText.Type = TypifiedTextType.FirstValue;
                    this.currentText.Value = this.filterValue;
                }

                this.ShowHideInputControls();
                this.OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shared by all three text boxes, so whichever one is visible feeds textValue; the
        /// parameter combo's NewParameterValue is kept in step with the typed text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            this.textValue = textBox.Text;
            this.cbParameters.NewParameterValue = this.textValue;

            if (this.LiveUpdate)
            {
                this.FireValueChanged();
            }
        }

        /// <summary>
        /// In multiline Text mode Enter inserts a line break, so it is not taken as a commit.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                if (this.AllowMultilineCurrentSelectedValue())
                {
                    return;
                }

                this.FireValueChanged();
            }
        }

        /// <summary>
        /// Focus loss commits too; FireValueChanged ignores it when nothing changed, so Enter
        /// followed by focus loss raises only once.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.FireValueChanged();
        }

        private void TxtValue_Completed(object sender, EventArgs e)
        {
            this.FireValueChanged();
        }

        /// <summary>
        /// Starts the picker from the current text; an accepted result is written to txtValue.Text,
        /// which goes through TextBox_TextChanged and the normal update path.
        /// </summary>
        private void BtnPick_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetDataLoader() != null)
            {
                object result = this.textValue;
                if (ItemPickerWindow.ShowPicker(
                    this.GetDataLoader(),
                    this.GetPickAction(),
                    ref result,
                    null,
                    this.GetTitle(),
                    this.GetPattern(),
                    Window.GetWindow(this)))
                {
                    this.txtValue.Text = result.ToString();
                }
            }
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // Runs the clear action if one was set.
            this.GetClearAction()?.Invoke();
        }

        /// <summary>
        /// With LiveUpdate on, TextChanged already pushes every change, so a path change pushes
        /// only when it is off.
        /// </summary>
        private void TxtFilePath_PathChanged(object sender, EventArgs e)
        {
            if (!this.LiveUpdate)
            {
                this.FireValueChanged();
            }
        }

        private void TxtFolderPath_PathChanged(object sender, EventArgs e)
        {
            if (!this.LiveUpdate)
            {
                this.FireValueChanged();
            }
        }

        /// <summary>
        /// Selections are pushed straight to the model and ValueChanged regardless of LiveUpdate;
        /// InitializeParameterNamesComboBox detaches this handler while it reloads the combo.
        /// </summary>
        private void CbParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.parameterValue = this.cbParameters.SelectedValue;
            this.UpdateObjectModel();
            this.DebounceValueChanged(e);
        }

        /// <summary>
        /// The same combo serves List and FirstValue, so the current mode decides which cache
        /// receives the selection.
        /// </summary>
        private void CbValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.currentText.Type == TypifiedTextType.List)
            {
                this.listValue = this.cbValues.SelectedValue;
            }
            else if (this.currentText.Type == TypifiedTextType.FirstValue)
            {
                this.filterValue = this.cbValues.SelectedValue;
            }

            this.UpdateObjectModel();
            this.DebounceValueChanged(e);
        }

        /// <summary>
        /// The guard compares textValue with the model's value, so a commit with nothing new typed
        /// does nothing. Example: with Value "ab", typing "c" gives textValue "abc", which differs,
        /// so the model becomes "abc" and ValueChanged is queued; a later focus loss finds both
        /// equal and stops.
        /// </summary>
        private void FireValueChanged()
        {
            if (this.currentText != null && this.textValue != this.currentText.Value)
            {
                this.UpdateObjectModel();
                this.DebounceValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copies only the current mode's cache into Value; the other caches keep their values for
        /// later mode switches.
        /// </summary>
        private void UpdateObjectModel()
        {
            if (this.currentText != null)
            {
                if (this.currentText.Type == TypifiedTextType.Text)
                {
                    this.currentText.Value = this.textValue;
                    return;
                }

                if (this.currentText.Type == TypifiedTextType.List)
                {
                    this.currentText.Value = this.listValue;
                    return;
                }

                if (this.currentText.Type == TypifiedTextType.Parameter)
                {
                    this.currentText.Value = this.parameterValue;
                    return;
                }

                if (this.currentText.Type == TypifiedTextType.FirstValue)
                {
                    this.currentText.Value = this.filterValue;
                }
            }
        }

        /// <summary>
        /// Serves as txtValue's action in Date kind. It starts from today's date, or from the box's
        /// text when that parses exactly in the resource format under the invariant culture. If the
        /// dialog is confirmed with a date, that date is returned in the same format; otherwise
        /// textValue is returned and the text stays as it was. Example: the text "xyz" fails to
        /// parse, so the dialog opens on today.
        /// </summary>
        private string DatesSuggester(string s)
        {
            DateTime? date;
            var strDate = DateTime.Now;

            date = strDate.Date;
            if (!string.IsNullOrWhiteSpace(this.txtValue.Text) && DateTime.TryParseExact(this.txtValue.Text, ResourceStrings.ResolveString(548615470), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
            {
                date = parsedDate;
            }

            if (DateDialog.ShowDateDialog(ref date, null) && date.HasValue)
            {
                strDate = date.Value;
                return strDate.ToString(ResourceStrings.ResolveString(548615470), CultureInfo.InvariantCulture);
            }

            return this.textValue;
        }

        /// <summary>
        /// Shows the one input that matches the mode and hides the others, refills the combo for
        /// Parameter, List or FirstValue, and then resizes, since multiline applies only to Text
        /// mode.
        /// </summary>
        private void ShowHideInputControls()
        {
            if (this.currentText == null)
            {
                return;
            }

            if (this.currentText.Type == TypifiedTextType.Text)
            {
                this.ShowHideTextInputs();
                WpfUtil.SetVisibility(false, this.cbParameters, this.cbValues, this.btnAction);
            }
            else if (this.currentText.Type == TypifiedTextType.Parameter)
            {
                WpfUtil.SetVisibility(true, this.cbParameters);
                WpfUtil.SetVisibility(false, this.GetCurrentTextBox(), this.btnPick, this.btnAction, this.cbValues);
                this.InitializeParameterNamesComboBox();
            }
            else if (this.currentText.Type == TypifiedTextType.List)
            {
                WpfUtil.SetVisibility(true, this.cbValues);
                WpfUtil.SetVisibility(false, this.GetCurrentTextBox(), this.btnPick, this.cbParameters);
                // In List mode the action button appears only when AllowInvoke is set.
                WpfUtil.SetVisibility(this.AllowInvoke, this.btnAction);
                this.InitializeListValuesComboBox();
            }
            else if (this.currentText.Type == TypifiedTextType.FirstValue)
            {
                WpfUtil.SetVisibility(true, this.cbValues);
                WpfUtil.SetVisibility(false, this.GetCurrentTextBox(), this.btnPick, this.btnAction, this.cbParameters);
                this.InitializeFilterValuesComboBox();
            }

            this.UpdateHeight();
        }

        /// <summary>
        /// In Text mode txtValue serves the None, Date, Pick and Custom kinds, FilePath and
        /// FolderPath each have their own box, and the pick button appears only for Pick.
        /// </summary>
        private void ShowHideTextInputs()
        {
            if (this.currentText != null && this.currentText.Type == TypifiedTextType.Text)
            {
                WpfUtil.SetVisibility(HelperUtil.IsOneOf(this.paramKind, HelperKind.None, HelperKind.Date, HelperKind.Pick, HelperKind.Custom), this.txtValue);
                WpfUtil.SetVisibility(this.paramKind == HelperKind.FilePath, this.txtFilePath);
                WpfUtil.SetVisibility(this.paramKind == HelperKind.FolderPath, this.txtFolderPath);
                WpfUtil.SetVisibility(this.paramKind == HelperKind.Pick, this.btnPick);

                // Date kind turns on the value box's action and attaches DatesSuggester as its
                // picker.
                if (this.paramKind == HelperKind.Date)
                {
                    this.SetInputDateMode(true);
                    this.ShowInputPicker(
                        ResourceLoader.GetImage(ResourceStrings.ResolveString(548593703)),
                        Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548595670)),
                        this.DatesSuggester);
                }

                // Writing the cached text into the box that is now visible restores it after a
                // mode or kind change; only that box is written.
                if (HelperUtil.IsOneOf(this.paramKind, HelperKind.None, HelperKind.Date, HelperKind.Pick, HelperKind.Custom))
                {
                    this.txtValue.Text = this.textValue;
                    return;
                }

                if (this.paramKind == HelperKind.FilePath)
                {
                    this.txtFilePath.Text = this.textValue;
                    return;
                }

                if (this.paramKind == HelperKind.FolderPath)
                {
                    this.txtFolderPath.Text = this.textValue;
                }
            }
        }

        /// <summary>
        /// Returns the box used in Text mode for the current kind; every kind except FilePath and
        /// FolderPath uses txtValue.
        /// </summary>
        private TextBox GetCurrentTextBox()
        {
            if (this.paramKind == HelperKind.FilePath)
            {
                return this.txtFilePath;
            }

            if (this.paramKind == HelperKind.FolderPath)
            {
                return this.txtFolderPath;
            }

            return this.txtValue;
        }

        /// <summary>
        /// Runs LoadTypifiedText again on the same object, refreshing the caches and controls from
        /// its current Type and Value.
        /// </summary>
        public void ReloadValue()
        {
            this.LoadTypifiedText(this.currentText);
        }

        /// <summary>
        /// Switches to Text mode with an empty value and reloads; does nothing while no value is
        /// loaded.
        /// </summary>
        public void ResetValue()
        {
            if (this.currentText != null)
            {
                this.currentText.Value = string.Empty;
                this.currentText.Type = TypifiedTextType.Text;
                this.LoadTypifiedText(this.currentText);
            }
        }

        #region Initialization

        /// <summary>
        /// The selection handler is detached during reinitialization so that loading items and
        /// restoring the cached selection are not taken as a user choice, which would rewrite the
        /// cache and raise ValueChanged.
        /// </summary>
        private void InitializeParameterNamesComboBox()
        {
            this.cbParameters.SelectionChanged -= this.CbParameters_SelectionChanged;
            this.cbParameters.Initialize(this.parameterValue);
            this.cbParameters.SelectionChanged += this.CbParameters_SelectionChanged;
        }

        /// <summary>
        /// Fills the values combo with listValues and selects listValue, detaching the handler for
        /// the same reason.
        /// </summary>
        private void InitializeListValuesComboBox()
        {
            this.cbValues.SelectionChanged -= this.CbValues_SelectionChanged;
            this.cbValues.LoadItemsFromStrings(this.listValues, this.listValue, false);
            this.cbValues.SelectionChanged += this.CbValues_SelectionChanged;
        }

        /// <summary>
        /// Uses the same combo as List mode, filled with filterValues and filterValue instead.
        /// </summary>
        private void InitializeFilterValuesComboBox()
        {
            this.cbValues.SelectionChanged -= this.CbValues_SelectionChanged;
            this.cbValues.LoadItemsFromStrings(this.filterValues, this.filterValue, false);
            this.cbValues.SelectionChanged += this.CbValues_SelectionChanged;
        }

        #endregion

        /// <summary>
        /// This method validates the current value of this editor.
        /// </summary>
        /// <param name="errorMessage">The error message that may be shown if the current value is invalid.</param>
        /// <param name="focus">The action that will be executed if the validation fails.</param>
        /// <returns><see langword="true"/> if the current value is valid; otherwise, <see langword="false"/>.</returns>
        public bool ValidateValue(string errorMessage, Action focus)
        {
            // A missing value fails even when validation is disabled, because this check comes
            // first.
            if (this.currentText == null)
            {
                return false;
            }

            if (!this.ValidationEnabled)
            {
                return true;
            }

            // Text mode validates whichever text box the current kind selects; an empty
            // errorMessage falls back to a resource default.
            if (this.currentText.Type == TypifiedTextType.Text)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ResourceStrings.ResolveString(548617303);
                }

                return ValidationHelper.ValidateTextBox(this.GetCurrentTextBox(), errorMessage, false, focus, false);
            }

            if (this.currentText.Type == TypifiedTextType.Parameter)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ResourceStrings.ResolveString(548616768);
                }

                return this.cbParameters.ValidateRequired(errorMessage, focus);
            }

            // List and FirstValue both end up here and validate the values combo.
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = ResourceStrings.ResolveString(548617303);
            }

            return this.cbValues.ValidateRequired(errorMessage, focus);
        }

        public bool HasTypifiedValue()
        {
            // False when nothing is loaded; otherwise the loaded object's own HasValue decides.
            return this.currentText != null && this.currentText.HasValue;
        }

        /// <summary>
        /// Writes the new value into the current mode and reloads, so the mode's cache and its
        /// input control take the value before ValueChanged is queued; an equal value does nothing.
        /// </summary>
        public void ChangeValue(string value)
        {
            if (value != this.currentText.Value)
            {
                this.currentText.Value = value;
                this.ReloadValue();
                this.DebounceValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Focus goes to the control the current mode shows; List and FirstValue share cbValues.
        /// </summary>
        public void FocusInput()
        {
            if (this.currentText == null)
            {
                return;
            }

            if (this.currentText.Type == TypifiedTextType.Text)
            {
                this.GetCurrentTextBox().Focus();
                return;
            }

            if (this.currentText.Type == TypifiedTextType.Parameter)
            {
                this.cbParameters.Focus();
                return;
            }

            this.cbValues.Focus();
        }

        public IEnumerable<string> GetListValues()
        {
            return this.listValues;
        }

        /// <summary>
        /// Stores the items; the combo is refilled right away only in List mode, otherwise
        /// ShowHideInputControls fills it when List mode is next shown.
        /// </summary>
        public void SetListValues(IEnumerable<string> values)
        {
            this.listValues = values;

            if (this.currentText != null && this.currentText.Type == TypifiedTextType.List)
            {
                this.InitializeListValuesComboBox();
            }
        }

        public IEnumerable<string> GetFilterValues()
        {
            return this.filterValues;
        }

        /// <summary>
        /// Stores the items; the combo is refilled right away only in FirstValue mode.
        /// </summary>
        public void SetFilterValues(IEnumerable<string> values)
        {
            this.filterValues = values;

            if (this.currentText != null && this.currentText.Type == TypifiedTextType.FirstValue)
            {
                this.InitializeFilterValuesComboBox();
            }
        }

        /// <summary>
        /// IsSearchEnabled and AllowFilter both read and write cbValues.AllowFilter, so they are
        /// one setting.
        /// </summary>
        public bool IsSearchEnabled
        {
            get { return this.cbValues.AllowFilter; }
            set { this.cbValues.AllowFilter = value; }
        }

        public string SelectedValueText
        {
            // Maps to the values combo's missing display value.
            get { return this.cbValues.GetMissingDisplayValue(); }
            set { this.cbValues.SetMissingDisplayValue(value); }
        }

        public string Text
        {
            // Reads and writes whichever text box the current kind selects, whatever the mode.
            get { return this.GetCurrentTextBox().Text; }
            set { this.GetCurrentTextBox().Text = value; }
        }

        public bool IsPickEnabled()
        {
            return this.btnPick.IsEnabled;
        }

        public void SetPickEnabled(bool value)
        {
            this.btnPick.IsEnabled = value;
        }

        public bool IsActionEnabled()
        {
            return this.btnAction.IsEnabled;
        }

        public void SetActionEnabled(bool value)
        {
            this.btnAction.IsEnabled = value;
        }

        /// <summary>
        /// Controls whether the action button can be shown in List mode.
        /// </summary>
        public bool AllowInvoke
        {
            get { return this.allowInvoke; }
            set { this.allowInvoke = value; }
        }

        public void ShowActionButton()
        {
            // Acts only in List mode with AllowInvoke set, the one case in which btnAction is
            // visible.
            if (this.AllowInvoke && this.currentText != null && this.currentText.Type == TypifiedTextType.List)
            {
                this.btnAction.ActivateIcon();
            }
        }

        public void HideActionButton()
        {
            if (this.AllowInvoke && this.currentText != null && this.currentText.Type == TypifiedTextType.List)
            {
                this.btnAction.DeactivateIcon();
            }
        }

        /// <summary>
        /// Selects the option for the current type without raising BtnValueType_SelectionChanged,
        /// which would overwrite Value with a cache and raise Changed. The integer value of the
        /// type picks from texts ordered List, Text, Parameter, Filter, the same order
        /// UpdateOptionsText uses.
        /// </summary>
        private void InitializeValueTypeSelector()
        {
            if (this.currentText != null)
            {
                this.btnValueType.SelectionChanged -= this.BtnValueType_SelectionChanged;
                this.btnValueType.SelectedOptionText = HelperUtil.Choose(
                    (int)this.currentText.Type,
                    new[] { this.ListOptionText, this.TextOptionText, this.GetParameterOptionText(), this.GetFilterOptionText() });
                this.btnValueType.SelectionChanged += this.BtnValueType_SelectionChanged;
            }
        }

        public string ParameterName
        {
            get { return this.cbParameters.NewParameterName; }
            set { this.cbParameters.NewParameterName = value; }
        }

        public bool UseMonospaceFont
        {
            // Setter only; switches txtValue between two font families named in resources.
            set
            {
                this.txtValue.FontFamily = value ?
                    new FontFamily(ResourceStrings.ResolveString(548628703)) :
                    new FontFamily(ResourceStrings.ResolveString(548664302));
            }
        }

        /// <summary>
        /// Attaches a synchronous picker to the value box; DatesSuggester is attached this way in
        /// Date kind.
        /// </summary>
        public void ShowInputPicker(ImageSource image, string text, Func<string, string> picker)
        {
            this.txtValue.ConfigureSyncAction(image, text, picker);
        }

        public void ShowAsyncInputPicker(ImageSource image, string text, Func<string, Task<string>> picker)
        {
            this.txtValue.ConfigureAsyncAction(image, text, picker);
        }

        public void ClearInputPicker()
        {
            this.txtValue.ClearAction();
        }

        public void SetInputDateMode(bool value)
        {
            this.txtValue.SetActionEnabled(value);
        }

        /// <summary>
        /// Leaving Date kind clears the date action from txtValue so other kinds do not keep it;
        /// the text inputs and height are then refreshed for the new kind.
        /// </summary>
        public void SetParameterKind(HelperKind kind)
        {
            if (this.paramKind == HelperKind.Date && kind != HelperKind.Date)
            {
                this.ClearInputPicker();
            }

            this.paramKind = kind;
            this.ShowHideTextInputs();
            this.UpdateHeight();
        }

        public void SetInputText(string text)
        {
            this.txtValue.SetPlaceholder(text);
        }

        public void SetInputPlaceholder(string text)
        {
            this.txtValue.ApplyPlaceholder(text);
        }

        public void AddFilterCommand(string name, string mergeToken, ImageSource image)
        {
            this.cbValues.AddCommand(name, mergeToken, image);
        }

        public void CloseFilterPopup()
        {
            this.cbValues.ClosePopup();
        }

        public bool AllowFilter
        {
            get { return this.cbValues.AllowFilter; }
            set { this.cbValues.AllowFilter = value; }
        }

        public string GetFilePath()
        {
            return this.txtFilePath.GetReferencePath();
        }

        public void SetFilePath(string text)
        {
            // One path is passed to both the file box's reference path and the folder box's
            // document path.
            this.txtFilePath.SetReferencePath(text);
            this.txtFolderPath.SetDocumentPath(text);
        }

        public void SetValueWithColumns(TypifiedText parameter, MetaDataset md)
        {
            // Assigning TypifiedText runs LoadTypifiedText through the property callback, so
            // LoadColumnNames sees the new value and its type.
            this.TypifiedText = parameter;
            this.LoadColumnNames(md);
        }

        public void LoadColumnNames(MetaDataset md)
        {
            // The current value is passed only in FirstValue mode; any other mode passes null.
            this.SetFilterValues(
                MetaDataset.GetKnownColumnNames(
                    md,
                    this.TypifiedText.Type == TypifiedTextType.FirstValue ? this.TypifiedText.Value : null));
        }

        /// <summary>
        /// Each Show and Hide option method records its flag and rebuilds the selector through
        /// UpdateOptions; all of them do nothing while btnValueType is null.
        /// </summary>
        public void ShowTextOption()
        {
            if (this.btnValueType != null)
            {
                this.showTextOption = true;
                this.UpdateOptions();
            }
        }

        public void HideTextOption()
        {
            if (this.btnValueType != null)
            {
                this.showTextOption = false;
                this.UpdateOptions();
            }
        }

        public void ShowListOption()
        {
            if (this.btnValueType != null)
            {
                this.showListOption = true;
                this.UpdateOptions();
            }
        }

        public void HideListOption()
        {
            if (this.btnValueType != null)
            {
                this.showListOption = false;
                this.UpdateOptions();
            }
        }

        public void ShowParameterOption()
        {
            if (this.btnValueType != null)
            {
                this.showParameterOption = true;
                this.UpdateOptions();
            }
        }

        public void HideParameterOption()
        {
            if (this.btnValueType != null)
            {
                this.showParameterOption = false;
                this.UpdateOptions();
            }
        }

        public void ShowFilterOption()
        {
            if (this.btnValueType != null)
            {
                this.showFilterOption = true;
                this.UpdateOptions();
            }
        }

        public void HideFilterOption()
        {
            if (this.btnValueType != null)
            {
                this.showFilterOption = false;
                this.UpdateOptions();
            }
        }

        /// <summary>
        /// Rebuilds the item text first, so that reselecting the current type and refreshing
        /// visibility work on the new option set.
        /// </summary>
        private void UpdateOptions()
        {
            this.UpdateOptionsText();
            this.InitializeValueTypeSelector();
            this.ShowHideInputControls();
        }

        /// <summary>
        /// Builds the selector items in a fixed order, List, Text, Parameter, Filter, joined by a
        /// resource separator. Example: with the list option hidden and the others shown, the
        /// result holds the text, parameter and filter option texts in that order.
        /// </summary>
        private void UpdateOptionsText()
        {
            if (this.btnValueType != null)
            {
                var strOptions = string.Empty;

                if (this.showListOption)
                {
                    strOptions = this.ListOptionText;
                }

                if (this.showTextOption)
                {
                    strOptions = StringUtil.AppendIfNotEmpty(strOptions, ResourceStrings.ResolveString(548617661)) + this.TextOptionText;
                }

                if (this.showParameterOption)
                {
                    strOptions = StringUtil.AppendIfNotEmpty(strOptions, ResourceStrings.ResolveString(548617661)) + this.GetParameterOptionText();
                }

                if (this.showFilterOption)
                {
                    strOptions = StringUtil.AppendIfNotEmpty(strOptions, ResourceStrings.ResolveString(548617661)) + this.GetFilterOptionText();
                }

                this.btnValueType.ItemsText = strOptions;
            }
        }

        /// <summary>
        /// The mode is recognized by these texts, so a change passes both the old and the new text
        /// to the selector before being stored; the same holds for the other three option texts.
        /// </summary>
        public string ListOptionText
        {
            get { return this.listOptionText; }
            set
            {
                if (this.listOptionText != value)
                {
                    this.btnValueType.ContainsOption(this.listOptionText, value);
                    this.listOptionText = value;
                }
            }
        }

        public string TextOptionText
        {
            get { return this.textOptionText; }
            set
            {
                if (this.textOptionText != value)
                {
                    this.btnValueType.ContainsOption(this.textOptionText, value);
                    this.textOptionText = value;
                }
            }
        }

        public string GetParameterOptionText()
        {
            return this.parameterOptionText;
        }

        public void SetParameterOptionText(string value)
        {
            if (this.parameterOptionText != value)
            {
                this.btnValueType.ContainsOption(this.parameterOptionText, value);
                this.parameterOptionText = value;
            }
        }

        public string GetFilterOptionText()
        {
            return this.filterOptionText;
        }

        public void SetFilterOptionText(string value)
        {
            if (this.filterOptionText != value)
            {
                this.btnValueType.ContainsOption(this.filterOptionText, value);
                this.filterOptionText = value;
            }
        }

        /// <summary>
        /// A change to AllowMultiline resizes the inputs at once.
        /// </summary>
        private static void AllowMultilinePropertyValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterEditor2)dob).UpdateHeight();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value text box can display more than one line of text.
        /// </summary>
        public bool AllowMultiline
        {
            get
            {
                return (bool)this.GetValue(AllowMultilineProperty);
            }

            set
            {
                this.SetValue(AllowMultilineProperty, value);
            }
        }

        /// <summary>
        /// Multiline applies only when AllowMultiline is on, Text mode is active and the current
        /// kind uses txtValue; the path boxes stay single-line.
        /// </summary>
        private bool AllowMultilineCurrentSelectedValue()
        {
            return this.AllowMultiline && this.currentText != null && this.currentText.Type == TypifiedTextType.Text && this.GetCurrentTextBox() == this.txtValue;
        }

        /// <summary>
        /// The value box grows to 72 in multiline and 24 otherwise, while every other control stays
        /// at 24. The buttons are aligned to the top so they stay level with the first line when
        /// the value box grows.
        /// </summary>
        private void UpdateHeight()
        {
            var allowMultiline = this.AllowMultilineCurrentSelectedValue();
            this.txtValue.Height = allowMultiline ? 72 : 24;
            this.txtValue.AcceptsReturn = allowMultiline;
            this.txtValue.AcceptsTab = allowMultiline;
            this.txtValue.TextWrapping = allowMultiline ? TextWrapping.Wrap : TextWrapping.NoWrap;
            this.txtValue.VerticalScrollBarVisibility = allowMultiline ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
            this.txtValue.Padding = allowMultiline ? MultilinePadding : SingleLinePadding;
            this.txtValue.VerticalContentAlignment = allowMultiline ? VerticalAlignment.Top : VerticalAlignment.Center;
            this.txtFilePath.Height = 24;
            this.txtFolderPath.Height = 24;
            this.cbParameters.Height = 24;
            this.cbValues.Height = 24;
            this.btnValueType.Height = 24;
            this.btnAction.Height = 24;
            this.btnPick.Height = 24;
            this.btnValueType.VerticalAlignment = VerticalAlignment.Top;
            this.btnAction.VerticalAlignment = VerticalAlignment.Top;
            this.btnPick.VerticalAlignment = VerticalAlignment.Top;
        }

        /// <summary>
        /// Every assignment to the TypifiedText property, whether from a binding or in code,
        /// reloads the editor.
        /// </summary>
        private static void TypifiedTextPropertyChanged(DependencyObject dob, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterEditor2)dob).LoadTypifiedText((TypifiedText)e.NewValue);
        }

        public TypifiedText TypifiedText
        {
            get
            {
                return (TypifiedText)this.GetValue(TypifiedTextProperty);
            }

            set
            {
                this.SetValue(TypifiedTextProperty, value);
            }
        }

        /// <summary>
        /// Copies Value into its mode's cache, selects the matching option, and then shows the
        /// controls. The combo selection is set last so that ShowHideInputControls has filled the
        /// combo first.
        /// </summary>
        public void LoadTypifiedText(TypifiedText value)
        {
            this.currentText = value;

            if (this.currentText != null)
            {
                if (this.currentText.Type == TypifiedTextType.Text)
                {
                    this.textValue = this.currentText.Value;
                    this.cbParameters.NewParameterValue = this.textValue;
                }
                else if (this.currentText.Type == TypifiedTextType.List)
                {
                    this.listValue = this.currentText.Value;
                }
                else if (this.currentText.Type == TypifiedTextType.FirstValue)
                {
                    this.filterValue = this.currentText.Value;
                }
                else if (this.currentText.Type == TypifiedTextType.Parameter)
                {
                    this.parameterValue = this.currentText.Value;
                }

                this.InitializeValueTypeSelector();
                this.ShowHideInputControls();

                if (this.currentText.Type == TypifiedTextType.Parameter)
                {
                    this.cbParameters.SelectedValue = this.currentText.Value;
                }
                else if (this.currentText.Type == TypifiedTextType.List ||
                    this.currentText.Type == TypifiedTextType.FirstValue)
                {
                    this.cbValues.SelectedValue = this.currentText.Value;
                }
            }
            else
            {
                // With no value, the selector goes back to its first option and the value inputs
                // are hidden.
                this.btnValueType.SelectedOptionIndex = 0;
                WpfUtil.SetVisibility(false, this.GetCurrentTextBox(), this.cbParameters, this.cbValues);
            }
        }

        /// <summary>
        /// With a positive debounce time, each call cancels the previous wait, so a burst of
        /// changes raises ValueChanged once, after the last of them. Example: at 300 ms with edits
        /// at 0, 100 and 200 ms, the first two delays are canceled and ValueChanged fires near 500
        /// ms with the last call's arguments. The cancellation exception is swallowed. A time of
        /// zero or less raises the event at once.
        /// </summary>
        protected virtual async void DebounceValueChanged(EventArgs e)
        {
            if (this.OnValueChangedDebounceTime > 0)
            {
                this.debounceCts?.Cancel();
                this.debounceCts = new CancellationTokenSource();

                try
                {
                    await Task.Delay(this.OnValueChangedDebounceTime, this.debounceCts.Token);
                    this.ValueChanged?.Invoke(this, e);
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                this.ValueChanged?.Invoke(this, e);
            }
        }

        protected virtual void OnChanged(EventArgs e)
        {
            this.Changed?.Invoke(this, e);
        }

        protected virtual void RaiseStringChanged(StringEventArgs e)
        {
            this.StringChanged?.Invoke(this, e);
        }

        protected virtual void RaiseStringChanged(string value)
        {
            this.RaiseStringChanged(new StringEventArgs(value));
        }

        public int OnValueChangedDebounceTime
        {
            get
            {
                return (int)this.GetValue(OnValueChangedDebounceTimeProperty);
            }

            set
            {
                this.SetValue(OnValueChangedDebounceTimeProperty, value);
            }
        }

        /// <summary>
        /// Maps a parameter's concrete type to a HelperKind; any other type, and null, gives None.
        /// </summary>
        public static HelperKind GetParameterKind(ParameterBase parameter)
        {
            if (parameter is DateParameter)
            {
                return HelperKind.Date;
            }

            if (parameter is FilePathParameter)
            {
                return HelperKind.FilePath;
            }

            if (parameter is FolderPathParameter)
            {
                return HelperKind.FolderPath;
            }

            return HelperKind.None;
        }

        /// <summary>
        /// Passes the command button's text from the values combo on as StringChanged.
        /// </summary>
        private void CbValues_CommandButtonClick(object sender, StringEventArgs e)
        {
            this.RaiseStringChanged(e.Value);
        }
    }
}
