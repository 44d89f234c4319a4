/*
 * A modal WPF dialog for writing an expression in an editor, by typing, by clicking entries in
 * side lists, or by using operator buttons, a function list and a date picker. The caller sets the
 * mode, the parameter names and the parameters before the window loads, and ShowExpressionDialog
 * does this in that order. WindowLoaded reads these values to pick which list to show and fills
 * both lists. Every insertion goes through InsertIntoExpression. Ctrl+Return or the OK button
 * calls Accept, which sets DialogResult so that ShowDialog returns. ShowExpressionDialog then
 * returns the trimmed text, or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;

namespace Views
{
    /// <summary>   Dialog for inserting expression values. </summary>
    internal sealed partial class ExpressionInsertDialog
    {
        /// <summary>
        /// Read only in WindowLoaded and GetAvailableParameters, so it must be set before the
        /// window loads to have any effect.
        /// </summary>
        private ExpressionMode mode;
        /// <summary>
        /// May be null, in which case GetAvailableParameters falls back to the parameters from
        /// AppContext.
        /// </summary>
        private IEnumerable<Parameter> parameters;
        /// <summary>
        /// Null is allowed: the normal-mode list then shows a warning in its place, and the search
        /// box is hidden.
        /// </summary>
        private IEnumerable<string> parameterNames;
        private IEnumerable<string> functionNames;

        /// <summary>
        /// Chooses which list is shown. It starts from the mode on load and then follows the mode
        /// selector, where index 0 means normal.
        /// </summary>
        private bool isNormalMode;

        /// <summary>   Creates the dialog. </summary>
        public ExpressionInsertDialog()
        {
            // The Loaded handler is attached after InitializeComponent, and it reads the mode,
            // names and parameters only once the window is shown, so setters called after
            // construction still take effect.
            InitializeComponent();

            Loaded += WindowLoaded;
            DialogPreferences();
        }

        /// <summary>   Gets the Expression Insert Dialog mode. </summary>
        /// <returns>   The Expression Insert Dialog mode. </returns>
        public ExpressionMode GetMode()
        {

            return mode;

        }

        /// <summary>   Sets the Expression Insert Dialog mode. </summary>
        /// <param name="e">    The mode. </param>
        public void SetMode(ExpressionMode e)
        {

            mode = e;

        }

        /// <summary>   Gets the parameters. </summary>
        /// <returns>   The parameters. </returns>
        public IEnumerable<Parameter> GetParameters()
        {

            return parameters;

        }

        /// <summary>   Sets the parameters. </summary>
        /// <param name="e">    The parameters. </param>
        public void SetParameters(IEnumerable<Parameter> e)
        {

            parameters = e;
        }

        /// <summary>   Gets the names. </summary>
        /// <returns>   The names. </returns>
        public IEnumerable<string> GetParameterNames()
        {

            return parameterNames;

        }

        /// <summary>   Sets the names. </summary>
        /// <param name="e">    The list of names. </param>
        public void SetParameterNames(IEnumerable<string> e)
        {

            parameterNames = e;
        }

        /// <summary>   Gets the function names. </summary>
        /// <returns>   The function names. </returns>
        public IEnumerable<string> GetFunctionNames()
        {

            return functionNames;

        }

        /// <summary>   Sets the function names. </summary>
        /// <param name="e">    The list of expression functions. </param>
        public void SetFunctionNames(IEnumerable<string> e)
        {

            functionNames = e;
        }

        private void WindowLoaded(object e, EventArgs v)
        {

            WpfUtil.RemoveWindowMinimizeButton(this);

            LocalizeControls<Button>("RemoveLogoutButton", new string[]{"Title"});

            // The selector appears only in Normal mode, while the other modes show a hint instead,
            // so only a dialog opened in Normal mode can switch lists.
            WpfUtil.SetVisibility(GetMode()==ExpressionMode.Normal, ModeSelectorControl);
            WpfUtil.SetVisibility(GetMode()!=ExpressionMode.Normal, ModeHintText);

            isNormalMode = GetMode()==ExpressionMode.Normal;

            // Runs before the function names are set, which is fine because UpdateLists touches
            // only the parameter and name lists.
            UpdateLists();

            SetFunctionNames(FunctionCatalog.dai());

            SuggestionList.ItemsSource = GetFunctionNames();

            ExpressionInput.FocusEditor();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing stops WPF from sizing the window to its content, so the window keeps
            // the size it was given.
            SizeToContent = SizeToContent.Manual;

            Icon = AppContext.anh();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            // Runs before base.OnClosing, so the location and size are saved whether the dialog
            // ends by OK or by cancel.
            SaveDialogPreferences();

            base.OnClosing(e);

        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            // The preview (tunneling) event fires before the editor sees the key, so Ctrl+Return
            // can be caught here.
            base.OnPreviewKeyDown(e);

            var isControlDown = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);

            //Ctrl+Return -> OK
            if(e.Key == Key.Return & isControlDown)
            {
                // Marking the event handled keeps the key press from reaching the editor.
                e.Handled = true;
                Accept();
            }
        }

        private void UpdateLists()
        {

            // The two panels are exclusive: normal mode shows the bracketed parameter-name panel,
            // any other state shows the curly-brace name list.
            WpfUtil.SetVisibility(isNormalMode, ParameterPanelBorder);
            WpfUtil.SetVisibility(!isNormalMode, NameList);

            if(isNormalMode)
            {

                if(GetParameterNames() != null)
                {

                    // Names are sorted alphabetically here, whatever order the caller supplied
                    // them in.
                    ParameterList.SetLinks(GetParameterNames()
                     .OrderBy(e => e)
                     .Select(e => new LinkItem(e, null, null)));
                }
                else
                {
                    // Replaces the panel's whole child with a warning, so in this case the
                    // parameter list is no longer inside the panel.
                    var warning = new EmptyDatapoolList();

                    warning.Text = "QuickBase";
                    // Caps the warning at the panel's width as laid out at this moment, so the
                    // text wraps instead of widening the dialog.
                    warning.MaxWidth = ParameterPanelBorder.ActualWidth;

                    ParameterPanelBorder.Child = warning;
                }

                WpfUtil.SetVisibility(GetParameterNames() != null, SearchBox);
            }
            else
            {

                // GetAvailableParameters keeps the caller's order, but the list is sorted by name
                // here for display.
                NameList.SetLinks(GetAvailableParameters()
                   .OrderBy(e => e.Name)
                   .Select(e => new LinkItem(e.Name, null, null)));

                WpfUtil.SetVisibility(true, SearchBox);

            }

            // Clearing a non-empty search raises TextChanged, which refills the list now shown
            // with the unfiltered items.
            SearchBox.Text = string.Empty;

        }

        private void ModeSelectorControl_SelectionChanged(object e, ConnectorErrorEventArgs v)
        {

            isNormalMode = ModeSelectorControl.SelectedIndex == 0;

            UpdateLists();
        }

        private void ExpressionInput_TextChanged(object e, EventArgs v)
        {

            // The preview is recomputed on every edit, so it always reflects the current text.
            PreviewLabel.Content = ExpressionParser.tryParse(ExpressionInput.GetText());
            ValidateButton.IsEnabled = !string.IsNullOrEmpty(ExpressionInput.GetText());
        }

        private void ExpressionInput_Dropping(object e, CancelableEventArgs v)
        {

            try
            {

                //grab the data 
                string param = v.emi().ToString();
                // The helper's boolean result becomes Cancel, so a true result stops the drop from
                // going ahead as usual.
                v.Cancel = ExpressionHelper.dab(ExpressionInput, param);

            }
            catch(Exception ex)
            {

                // A failure in the drop is shown to the user rather than passed on to the editor.
                ShowError(ex, null);

            }
        }

        private void ExpressionInput_DropFailed(object e, ErrorEventArgs v)
        {
            ShowError(v.acu(), v.acw());
        }

        private void ClearExpression_Click(object e, RoutedEventArgs v)
        {

            ExpressionInput.SetText(string.Empty);
        }

        private void SearchBox_TextChanged(object e, TextChangedEventArgs v)
        {
            //Names section search
            if(isNormalMode)
            {

                // An empty search string is a substring of every name at index 0, so clearing the
                // box brings back every entry.
                ParameterList.SetLinks(FilterParameterNames(SearchBox.Text.Trim()).Select(m => new LinkItem(m, null, null)));
                return;
            }

            //Parameters section search
            NameList.SetLinks(FilterParameters(SearchBox.Text.Trim()).Select(e => new LinkItem(e, null, null)));
        }

        private IEnumerable<string> FilterParameterNames(string e)
        {

            var subString = e;

            // A null name list becomes an empty sequence here, so searching while the warning is
            // shown yields nothing rather than throwing.
            return (GetParameterNames() ?? Enumerable.Empty<string>())
               .Where(m => m.IndexOf(subString, StringComparison.CurrentCultureIgnoreCase) >= 0)
               .OrderBy(m => m);

        }

        private IEnumerable<string> FilterParameters(string e)
        {

            var subString = e;

            // The match is case-insensitive under the current culture, for example the search
            // "rat" matches a parameter named "Duration".
            return GetAvailableParameters()
               .Where(m => m.Name.IndexOf(subString, StringComparison.CurrentCultureIgnoreCase) >= 0)
               .Select(m => m.Name)
               .OrderBy(m => m);

        }

        private void ParameterList_ItemSelected(object e, ConnectorSelectedEventArgs v)
        {
            // Entries from the normal list go into the expression wrapped in square brackets.
            InsertIntoExpression(StringUtil.InBrackets(v.eah().ToString()));
        }

        private void NameList_ItemSelected(object e, ConnectorSelectedEventArgs v)
        {
            // Entries from the name list go into the expression wrapped in curly braces, unlike
            // the square brackets used by the normal list.
            InsertIntoExpression(StringUtil.InCurlyBraces(v.eah().ToString()));
        }

        private void ReservedTextField_ValueSelected(object e, ConnectorErrorEventArgs v)
        {
            SetFunctionNames(FunctionCatalog.dah(v.Value));

            // The current search text is applied again, so the function list stays filtered after
            // its source changes.
            SuggestionList.ItemsSource = FilterFunctionNames(SuggestionSearchBox.Text.Trim());
        }

        private void SuggestionList_SelectionChanged(object e, SelectionChangedEventArgs v)
        {
            if(SuggestionList.SelectedValue == null)
            {

                DescriptionRun.Text = string.Empty;
            }
            else
            {
                DescriptionRun.Text = FunctionCatalog.daj(SuggestionList.SelectedValue.ToString());
            }

            // The description block is hidden whenever nothing is selected, along with the cleared
            // text.
            WpfUtil.SetVisibility(SuggestionList.SelectedValue != null, DescriptionText);

        }

        private void SuggestionList_ItemSelected(object e, ConnectorSelectedEventArgs v)
        {
            if(SuggestionList.SelectedValue != null)
            {
                // A function goes in as its name, empty parentheses and a space, for example "Sum"
                // becomes "Sum() ".
                InsertIntoExpression(SuggestionList.SelectedValue + "() ");
            }
        }

        private void SuggestionList_PreviewKeyDown(object e, KeyEventArgs v)
        {
            if(v.Key == Key.Space && SuggestionList.SelectedValue != null)
            {
                InsertIntoExpression(SuggestionList.SelectedValue + "() ");
                // Handling the space stops it from going further as an ordinary key press once the
                // function has been inserted.
                v.Handled = true;
            }
        }

        private void SuggestionSearchBox_TextChanged(object e, TextChangedEventArgs v)
        {
            SuggestionList.ItemsSource = FilterFunctionNames(SuggestionSearchBox.Text.Trim());
        }

        private IEnumerable<string> FilterFunctionNames(string e)
        {

            var subString = e;

            // Relies on the function names that WindowLoaded assigns before the list is shown.
            return GetFunctionNames()
               .Where(m => m.IndexOf(subString, StringComparison.CurrentCultureIgnoreCase) >= 0)
               .OrderBy(m => m);

        }

        private void FunctionHelp_Click(object e, RoutedEventArgs v)
        {
            AppContext.ann((string)SuggestionList.SelectedItem);
        }

        private void HelpButton_Click(object e, RoutedEventArgs v)
        {

            //Open help
            AppContext.ano();
        }

        private void OperatorButton_Click(object e, RoutedEventArgs v)
        {

            //Grab the value from the content
            var param = (string)((Button)e).Content;

            //Do not push the value if its a shortcut OR an operator
            if(!ExpressionHelper.dab(ExpressionInput, param) && !ExpressionHelper.dac(ExpressionInput, param))
            {

                //Push value
                InsertIntoExpression(param);
                return;
            }

            //Let system focus on the textarea
            ExpressionInput.FocusEditor();
        }

        private void CalendarToggle_Checked(object e, RoutedEventArgs v)
        {

            // The date is cleared before the popup opens, so closing it without picking a date
            // inserts nothing. Clearing it first also means the resulting SelectedDatesChanged
            // closes a popup that is not yet open.
            DateCalendar.SelectedDate = null;
            CalendarPopup.IsOpen = true;
        }

        private void CalendarToggle_Unchecked(object e, RoutedEventArgs v)
        {

            CalendarPopup.IsOpen = false;
        }

        private void CalendarPopup_Closed(object e, EventArgs v)
        {

            // Unchecking here keeps the toggle in step when the popup closes by itself, such as
            // when a date is picked or the user clicks outside it.
            CalendarToggle.IsChecked = false;
            if(DateCalendar.SelectedDate.HasValue)
            {
                // A date is inserted as an ISO-formatted date wrapped in FormatDate(...).
                InsertIntoExpression("FormatDate(" + ContractsUtil.FormatDateTimeAsIsoDate(DateCalendar.SelectedDate.Value) + ")");
            }
        }

        private void DateCalendar_SelectedDatesChanged(object e, SelectionChangedEventArgs v)
        {

            // Picking a date closes the popup, and CalendarPopup_Closed then does the insertion.
            CalendarPopup.IsOpen = false;
        }

        private void OkButton_Click(object e, RoutedEventArgs v)
        {
            Accept();
        }

        /// <summary>   Gets or sets the expression. </summary>
        /// <value> The expression. </value>
        public string Expression
        {
            // The getter trims but the setter does not, so text given in the setter comes back
            // without its outer whitespace.
            get { return ExpressionInput.GetText().Trim(); }
            set { ExpressionInput.SetText(value); }
        }

        private void InsertIntoExpression(string e)
        {
            // The editor gets focus back after each insertion, so the user can keep typing at
            // once.
            ExpressionInput.InsertText(e);
            ExpressionInput.FocusEditor();
        }

        private void Accept()
        {

            Expression = ExpressionInput.GetText().Trim();

            // For a window opened with ShowDialog, setting DialogResult closes it, which raises
            // OnClosing, and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>   Uses the given parameters if available, the current ones otherwise. </summary>
        /// <returns>   A collection of parameters. </returns>
        public IEnumerable<Parameter> GetAvailableParameters()
        {

            var p = GetParameters();
            if(p == null)
            {

                // Used when the caller passed no parameters.
                p = AppContext.alz()
                 .Parameters;
            }

            var parameters = p; //preserving user-set parameters order

            if(GetMode()==ExpressionMode.EditParameters)
            {

                // In EditParameters mode, entries with blank or whitespace-only names are dropped,
                // so they never reach the name list or its search.
                parameters = parameters.Where(e => !string.IsNullOrWhiteSpace(e.Name));

            }

            return parameters;

        }

        private void DialogPreferences()
        {

            // Called from the constructor, before the caller's setters or ShowDialog run.
            ConnectorBindingHelper.fis(this, AppContext.akz().ExpressionDialogLocationAndSize, false);

        }

        private void SaveDialogPreferences()
        {

            ConnectorBindingHelper.fiu(this, AppContext.akz().ExpressionDialogLocationAndSize);

        }

        /// <summary>   Opens the dialog and returns the expression that the user enters. </summary>
        /// <param name="expression">               If non-null, default value of the dialog text box. </param>
        /// <param name="wrappableProcessorQueryableNames">  The names to offer. </param>
        /// <param name="activityAndTestParameters">    The parameters to offer. </param>
        /// <param name="expressionDialogType">     The dialog mode. </param>
        /// <returns>   Null if canceled, else the expression the user entered. </returns>
        public static string ShowExpressionDialog(string expression, IEnumerable<string> wrappableProcessorQueryableNames, IEnumerable<Parameter> activityAndTestParameters, ExpressionMode expressionDialogType)
        {
            const bool clickOkReturnCode = true;

            // Create and open the expression dialog
            var d = new ExpressionInsertDialog {Expression = expression};
            d.SetParameterNames(wrappableProcessorQueryableNames);
            d.SetParameters(activityAndTestParameters);
            d.SetMode(expressionDialogType);
            // Blocks until the dialog closes. The result is null or false when the user cancels,
            // and true only after Accept.
            var result = d.ShowDialog();

            // Return the entered expression
            if(result.HasValue && result.Value == clickOkReturnCode)
                return d.Expression;
            else
                return null; // User canceled
        }
    }
}
