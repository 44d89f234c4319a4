/*
 * Lets the user edit an expression in a resizable modal dialog, with side lists of functions or
 * parameters and a keyword suggestion list whose picks are inserted into the editor at the caret.
 * EditExpression is the usual way in: it prefills the text and calls the setters before
 * ShowDialog, because OnLoaded reads the mode and the lists to decide which view to show. The
 * isVariablesVisible flag is shared by the list view, the mode selector and the side-list filter,
 * while columnNames feeds the suggestion list. Ctrl+Enter or the OK button accepts the text.
 * Window placement is restored from settings when the dialog is built and saved on every close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;

namespace Views
{
    internal sealed partial class ExpressionDialog : DialogWindow
    {
        /// <summary>
        /// Read in OnLoaded to choose the visible controls, and in GetAvailableParameters, which
        /// drops blank names in EditParameters mode.
        /// </summary>
        private ExpressionContext mode;
        /// <summary>
        /// When null, GetAvailableParameters falls back to the application's default parameters.
        /// </summary>
        private IEnumerable<Parameter> porameters;
        /// <summary>
        /// Shown in the variables view. When null, that view shows an image instead of the list and
        /// hides the filter box.
        /// </summary>
        private IEnumerable<string> variableDeclarations;
        /// <summary>
        /// Backs the suggestion list. OnLoaded replaces any value given through SetKeywords with
        /// the full catalog, and each filter category change replaces it again.
        /// </summary>
        private IEnumerable<string> columnNames;

        /// <summary>
        /// True shows the function host and false the parameter list. It also selects which list
        /// the filter box narrows.
        /// </summary>
        private bool isVariablesVisible;

        public ExpressionDialog()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            SizeChanged += ExpressionDialog_SizeChanged;

            // Restores the size and position that OnClosing saved, before the window is first
            // shown.
            loadDimensionsAndLocation();
        }

        public ExpressionContext GetMode()
        {
            return mode;
        }
        public void SetMode(ExpressionContext value)
        {
            mode = value;
        }

        public IEnumerable<Parameter> GetParameters()
        {
            return porameters;
        }
        public void SetParameters(IEnumerable<Parameter> value)
        {
            porameters = value;
        }

        public IEnumerable<string> GetFunctions()
        {
            return variableDeclarations;
        }
        public void SetFunctions(IEnumerable<string> value)
        {
            variableDeclarations = value;
        }

        public IEnumerable<string> GetKeywords()
        {
            return columnNames;
        }
        public void SetKeywords(IEnumerable<string> value)
        {
            columnNames = value;
        }

        #region Event Handlers

        /// <summary>
        /// By this point EditExpression has already applied the mode and lists, so the view can be
        /// chosen from them.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);

            this.LoadStyles<Button>(StringTable.Lookup(1419669679), new[] { StringTable.Lookup(1419737700) });

            // Only Normal mode lets the user switch views with the selector. Other modes show a
            // fixed label and the parameter view.
            WpfUtil.SetVisibility(mode == ExpressionContext.Normal, modeSelector);
            WpfUtil.SetVisibility(mode != ExpressionContext.Normal, modeLabel);

            isVariablesVisible = mode == ExpressionContext.Normal;
            setListBoxView();

            columnNames = ExpressionCatalog.GetAllKeywords();
            suggestionList.ItemsSource = columnNames;
            expressionEditor.FocusEditor();
        }
        private void ExpressionDialog_SizeChanged(object sender, SizeChangedEventArgs e) {
            // The 635 reserves room for the right-hand column so the left list cannot squeeze it
            // out; e.g. a 1000-wide window with a 5-wide splitter caps the left column at 360. A
            // window narrower than 640 gives 0, not a negative width.
            var maxWidth = Math.Max(0, e.NewSize.Width - MiddleColumn.ActualWidth - 635d);
            LeftColumn.MaxWidth = maxWidth;
            if (LeftColumn.ActualWidth > maxWidth) LeftColumn.Width = new GridLength(maxWidth);
        }
        /// <summary>
        /// Manual sizing with a resize grip lets the restored or user-set size stand, rather than
        /// fitting the window to its content.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            Icon = AppServices.GetApplicationIcon();
        }
        /// <summary>
        /// Runs whether the dialog is accepted or cancelled, so the placement is saved on every
        /// close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            saveDimensionsAndLocation();
            base.OnClosing(e);
        }
        /// <summary>
        /// Ctrl+Enter accepts from anywhere, including inside the editor. Marking it handled keeps
        /// the Return from being processed further.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
			
            var control = (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl));
            if (e.Key == Key.Return && control)
            {
                e.Handled = true;
                ok();
            }
        }
        
        /// <summary>
        /// Index 0 is the variables view; any other index shows parameters.
        /// </summary>
        private void modeComboBox_SelectionChanged(object sender, ValueChangedEventArgs e)
        {
            isVariablesVisible = modeSelector.SelectedIndex == 0;
            setListBoxView();
        }
        private void okButton_Click(object sender, EventArgs e)
        {
            ok();            
        }
        private void expressionEditor_TextChanged(object sender, EventArgs e)
        {
            setFormulaEvaluationResultTextBlock();
        }
        /// <summary>
        /// Cancels the editor's own insertion when ExpressionChecks has already handled the text.
        /// Exceptions are reported rather than left to escape the editor event.
        /// </summary>
        private void expressionEditor_TextInserting(object sender, CancelObjectEventArgs e)
        {
            try
            {
                var x = e.Object.ToString();
                e.Cancel = ExpressionChecks.TryHandleInsertion(expressionEditor, x);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }
        private void expressionEditor_Error(object sender, ErrorEventArgs2 e)
        {
            ReportError(e.GetException(), e.GetMessage());
        }
        private void clearExpression_Click(object sender, RoutedEventArgs e)
        {
            expressionEditor.SetText(string.Empty);
        }
        /// <summary>
        /// Filters whichever side list is visible using the trimmed text. An empty string keeps
        /// every item, because IndexOf of an empty string is 0.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isVariablesVisible)
                functionList.SetLinks(filterStringList(inputBox.Text.Trim()).Select(s => new ListItem2(s, null, null)));
            else
                parameterList.SetLinks(filterColumnNameList(inputBox.Text.Trim()).Select(s => new ListItem2(s, null, null)));
        }

        private IEnumerable<string> filterStringList(string s)
        {
            // Matches nothing when no function list was set; this filter is used only while the
            // variables view is shown.
            return (variableDeclarations ?? Enumerable.Empty<string>()).Where(x => x.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0).
                OrderBy(e => e);
        }

        /// <summary>
        /// Draws on the same source as the parameter list, so blank names are excluded in
        /// EditParameters mode. Matching ignores case, and results are sorted by name.
        /// </summary>
        private IEnumerable<string> filterColumnNameList(string text) {
            return GetAvailableParameters()
                .Where(x => x.Name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .Select(x => x.Name)
                .OrderBy(e => e);
        }

        /// <summary>
        /// The button caption is the command. If ExpressionChecks treats it as an insertion or a
        /// keyword, the editor is only refocused; otherwise the caption is inserted literally.
        /// </summary>
        private void addExpressionCommand(object sender, RoutedEventArgs e)
        {
            var command = (string) ((Button) sender).Content;
            if (!ExpressionChecks.TryHandleInsertion(expressionEditor, command) && !ExpressionChecks.TryHandleKeyword(expressionEditor, command))
                insert(command);
            else
                expressionEditor.FocusEditor();
        }
        /// <summary>
        /// Clearing the date first means filterPopup_Closed inserts nothing unless a date is picked
        /// in this opening.
        /// </summary>
        private void modeToggle_Checked(object sender, RoutedEventArgs e)
        {
            calendar.SelectedDate = null;
            datePopup.IsOpen = true;
        }
        private void filterButton_Click(object sender, RoutedEventArgs e)
        {
            datePopup.IsOpen = false;
        }

        /// <summary>
        /// Unchecking the toggle lets it open the popup again. A chosen date is inserted as an ISO
        /// date after a string-table prefix.
        /// </summary>
        private void filterPopup_Closed(object sender, EventArgs e)
        {
            modeToggle.IsChecked = false;

            if (calendar.SelectedDate != null)
                insert(StringTable.Lookup(1419737830) + ContractsUtil.FormatDateTimeAsIsoDate(calendar.SelectedDate.Value));
        }
        /// <summary>
        /// Choosing a date closes the popup, which triggers the insertion in filterPopup_Closed.
        /// </summary>
        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            datePopup.IsOpen = false;
        }
        #endregion

        #region Expression Adornments

        /// <summary>
        /// The preview shows the parse result of the current text. Help is enabled only while the
        /// text is non-empty.
        /// </summary>
        private void setFormulaEvaluationResultTextBlock()
        {
            previewLabel.Content = ExpressionParser.tryParse(expressionEditor.GetText());
            helpButton.IsEnabled = !string.IsNullOrEmpty(expressionEditor.GetText());
        }

        #endregion

        /// <summary>
        /// The getter trims the text. The setter stores the value as given and refreshes the
        /// preview.
        /// </summary>
        public string Expression {
            get { return expressionEditor.GetText().Trim(); }
            set
            {
                expressionEditor.SetText(value);
                setFormulaEvaluationResultTextBlock();
            }
        }

        /// <summary>
        /// Refocusing lets typing continue in the editor after a list or button click.
        /// </summary>
        private void insert(string insert)
        {
            expressionEditor.InsertText(insert);
            expressionEditor.FocusEditor();
        }

        /// <summary>
        /// Reassigning the trimmed text refreshes the preview. Setting DialogResult then closes the
        /// dialog and makes ShowDialog return true.
        /// </summary>
        private void ok()
        {
            Expression = expressionEditor.GetText().Trim();
            DialogResult = true;
        }

        /// <summary>
        /// The original order is kept; callers sort by name themselves.
        /// </summary>
        public IEnumerable<Parameter> GetAvailableParameters()
        {
            var pars = porameters ?? AppServices.GetDefault().Parameters;
            var parametersSortedByName = pars;
            if (mode == ExpressionContext.EditParameters)
                parametersSortedByName = pars.Where(p => !string.IsNullOrWhiteSpace(p.Name));
            return parametersSortedByName;
        }

        private void loadDimensionsAndLocation() {
            WindowPlacement.Restore(this, AppServices.GetSettings().ExpressionDialogLocationAndSize, false);
        }
        private void saveDimensionsAndLocation() {
            WindowPlacement.Save(this, AppServices.GetSettings().ExpressionDialogLocationAndSize);
        }

        /// <summary>
        /// Returns the trimmed expression when accepted, and null on cancel or close. The setters
        /// run before ShowDialog so that OnLoaded sees their values.
        /// </summary>
        public static string EditExpression(string expression, IEnumerable<string> variableDeclarations,
             IEnumerable<Parameter> parameters, ExpressionContext mode)
        {
            var dialog = new ExpressionDialog {Expression = expression};
            dialog.SetFunctions(variableDeclarations);
            dialog.SetParameters(parameters);
            dialog.SetMode(mode);
            bool? b = dialog.ShowDialog();
            
            return b == true ? dialog.Expression : null;
        }

        /// <summary>
        /// Parameter names are inserted in brackets, and variable names in curly braces.
        /// </summary>
        private void parametersListBox_LinkClicked(object sender, ObjectEventArgs e)
        {
            insert(StringUtil.InBrackets(e.Object.ToString()));
        }
        private void declareVariablesListBox_LinkClicked(object sender, ObjectEventArgs e)
        {
            insert(StringUtil.InCurlyBraces(e.Object.ToString()));
        }

        #region Filter Popup

        /// <summary>
        /// Swaps the suggestion source to the chosen category's keywords, then reapplies the
        /// current filter text.
        /// </summary>
        private void filterItemsComboBox_SelectionChanged(object sender, ValueChangedEventArgs e)
        {
            columnNames = ExpressionCatalog.GetKeywords(e.Value);
            suggestionList.ItemsSource = filterListBoxItems(filterBox.Text.Trim());
        }
        /// <summary>
        /// The hint block is visible only while an item is selected, and shows that item's catalog
        /// description.
        /// </summary>
        private void suggestionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suggestionList.SelectedValue == null)
                hintRun.Text = string.Empty;
            else
                hintRun.Text = ExpressionCatalog.GetDescription(suggestionList.SelectedValue.ToString());
            WpfUtil.SetVisibility(suggestionList.SelectedValue != null, hintBlock);
        }
        /// <summary>
        /// Inserts the selected suggestion followed by a string-table suffix, the same as pressing
        /// Space in the list.
        /// </summary>
        private void suggestionList_LinkClicked(object sender, ObjectEventArgs e)
        {
            if (suggestionList.SelectedValue != null)
                insert(suggestionList.SelectedValue + StringTable.Lookup(1419737822));
        }
        private void gotoItemButton_Click(object sender, RoutedEventArgs e)
        {
            AppServices.GoToItem((string) suggestionList.SelectedItem);
        }
        private void gotoItemParametersButton_Click(object sender, RoutedEventArgs e)
        {
            AppServices.GoToItemParameters();
        }
        /// <summary>
        /// Marking the Space handled keeps it from also acting on the list.
        /// </summary>
        private void filterListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && suggestionList.SelectedValue != null)
            {
                insert(suggestionList.SelectedValue + StringTable.Lookup(1419737822));
                e.Handled = true;
            }
        }
        private void filterComboBoxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            suggestionList.ItemsSource = filterListBoxItems(filterBox.Text.Trim());
        }

        /// <summary>
        /// Matches the trimmed filter text against columnNames, ignoring case, and sorts the
        /// result.
        /// </summary>
        private IEnumerable<string> filterListBoxItems(string s)
        {
            var q = s;
            return columnNames.Where(x => x.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0).
                OrderBy(e => e);
        }

        #endregion Filter Popup

        /// <summary>
        /// Called from OnLoaded and on each mode change. Without a function list, the host's
        /// content is replaced by a themed image no wider than the host's current width.
        /// </summary>
        private void setListBoxView()
        {
            WpfUtil.SetVisibility(isVariablesVisible, functionHost);
            WpfUtil.SetVisibility(!isVariablesVisible, parameterList);
            if (isVariablesVisible)
            {
                if (variableDeclarations != null)
                    functionList.SetLinks(variableDeclarations.OrderBy(e => e).Select(e => new ListItem2(e, null, null)));
                else
                    functionHost.Child = new ThemedImageControl { ImageKey = StringTable.Lookup(1419737603), MaxWidth = functionHost.ActualWidth };
                WpfUtil.SetVisibility(variableDeclarations != null, inputBox);
            }
            else
            {
                parameterList.SetLinks(GetAvailableParameters().OrderBy(p => p.Name).Select(p => new ListItem2(p.Name, null, null)));
                WpfUtil.SetVisibility(true, inputBox);
            }
            // Clearing the filter raises TextChanged, which refills the visible list unfiltered;
            // with no function list that path yields an empty list.
            inputBox.Text = string.Empty;
        }
    }
}
