namespace App.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.Controls;
    using Morph.Parameters;
    using Morph.CSContracts;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataServices.Expressions;
    using Morph.Engine.Expressions;

    /// <summary>
    /// ExpressionDialog
    /// </summary>
    internal sealed partial class ExpressionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        private ParameterScope parameterScope;
        private IEnumerable<string> parameterNames;
        private IEnumerable<string> favoriteNames;
        private IEnumerable<string> allNames;
        private Func<string, ParameterBase> parameterLookup;
        private bool showHelperButton = true;

        /// <summary>
        /// Expression dialog consctructor.
        /// </summary>
        public ExpressionDialog() : base() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnDialogLoaded);
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnDialogSizeChanged);

            //Enable and disable controls
            this.UpdateControlStates();

            //Format dialog from configurations
            this.ReadConfiguration();
        }

        #region Property Wrappers and Initializers
        /// <summary>
        /// Controls what data is displayed in the parameter/place holder hyperlinks below.
        /// </summary>
        public ParameterScope GetParameterScope() {
            return this.parameterScope;
        }

        /// <summary>
        /// Controls what data is displayed in the parameter/place holder hyperlinks below.
        /// </summary>
        public void SetParameterScope(ParameterScope scope) {
            this.parameterScope = scope;
        }

        /// <summary>
        /// Custom parameters to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public IEnumerable<string> GetParameterNames() {
            return this.parameterNames;
        }

        /// <summary>
        /// Custom parameters to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public void SetParameterNames(IEnumerable<string> names) {
            this.parameterNames = names;
        }

        /// <summary>
        /// Custom functions to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public IEnumerable<string> GetFavoriteNames() {
            return this.favoriteNames;
        }

        /// <summary>
        /// Custom functions to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public void SetFavoriteNames(IEnumerable<string> names) {
            this.favoriteNames = names;
        }

        /// <summary>
        /// Custom place holders to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public IEnumerable<string> GetAllNames() {
            return this.allNames;
        }

        /// <summary>
        /// Custom place holders to display below the code editor. Overrides the button selection and mode displayed above.
        /// </summary>
        public void SetAllNames(IEnumerable<string> names) {
            this.allNames = names;
        }

        /// <summary>
        /// Name of the parameter currently being edited.
        /// </summary>
        public string GetCurrentParameterName() {
            return this.currentParameterName;
        }

        /// <summary>
        /// Name of the parameter currently being edited.
        /// </summary>
        public void SetCurrentParameterName(string name) {
            this.currentParameterName = name;
        }

        /// <summary>
        /// Method for retrieving a parameter object matching a given parameter name.
        /// If there is more than one parameter with the same name, which one with the specified name is up to this method.
        /// </summary>
        public Func<string, ParameterBase> GetParameterLookup() {
            return this.parameterLookup;
        }

        /// <summary>
        /// Method for retrieving a parameter object matching a given parameter name.
        /// If there is more than one parameter with the same name, which one with the specified name is up to this method.
        /// </summary>
        public void SetParameterLookup(Func<string, ParameterBase> lookup) {
            this.parameterLookup = lookup;
        }

        /// <summary>
        /// Indicates if the parameter type selection (e.g. properties or fixed value) are shown on the UI.
        /// </summary>
        public bool GetShowHelperButton() {
            return this.showHelperButton;
        }

        /// <summary>
        /// Indicates if the parameter type selection (e.g. properties or fixed value) are shown on the UI.
        /// </summary>
        public void SetShowHelperButton(bool show) {
            this.showHelperButton = show;
        }
        #endregion

        #region GUI Events
        /// <summary>
        /// On dialog window load.
        /// </summary>
        private void OnDialogLoaded(object sender, System.Windows.RoutedEventArgs e) {
            //Remove minimize button
            WpfUtil.RemoveWindowMinimizeButton(this);

            this.rbu<System.Windows.Controls.Button>("CacheParametersButton", new string[] {"Content"});
            this.rbu<MenuItemBase>("CacheParametersButton", new string[] {});

            //Update UI
            this.UpdateDisplay();

            //Place holders
            this.SetAllNames(mm.giw());
            this.suggestionList.ItemsSource = this.GetAllNames();

            //Focus on the code editor
            this.expressionBox.ahbw();
        }

        /// <summary>
        /// Changes to how much space the main code editor occupies.
        /// </summary>
        private void OnDialogSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            //Limit how big the panel with available function or parameters can be
            double maxWidth = e.NewSize.Width - this.sideColumn.ActualWidth - 635.0;
            this.leftColumn.MaxWidth = maxWidth;
            if (this.leftColumn.ActualWidth > maxWidth)
                this.leftColumn.Width = new GridLength(maxWidth);

            //Limit how big the available parameters/function/functions controls can be vertically
            double maxHeight = e.NewSize.Height - 200.0;
            this.topRow.MaxHeight = maxHeight;
            if (this.topRow.ActualHeight > maxHeight)
                this.topRow.Height = new GridLength(maxHeight);
        }

        /// <summary>
        /// On dialog initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            //Base code
            base.OnInitialized(e);

            //Set the icon
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Icon = AppShell.ktw();
        }

        /// <summary>
        /// On dialog closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            //Write window configuration to file
            this.WriteConfiguration();

            //Base code (closes the window)
            base.OnClosing(e);
        }

        /// <summary>
        /// On preview key down.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            //Base code
            base.OnPreviewKeyDown(e);

            //Capture enter
            bool ctrlDown = e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            if (e.Key == System.Windows.Input.Key.Return && ctrlDown) {
                e.Handled = true;
                this.AcceptDialog();
            }
        }

        /// <summary>
        /// Updates display depending if private parameters should be shown or not.
        /// </summary>
        private void UpdateDisplay() {
            if(this.GetParameterScope() == ParameterScope.Parameters) {
                //Show controls
                WpfUtil.SetVisibility(true, this.functionsPanel);
                this.UpdateFunctions();
            } else {
                //Hide controls
                WpfUtil.SetVisibility(false, this.functionsPanel, this.leftSplitter);
                this.topRow.Height = new GridLength(0.0);
                this.topRow.MinHeight = 0.0;
                this.middleRow.Height = new GridLength(0.0);
                this.bottomRow.Height = new GridLength(1.0, GridUnitType.Star);
            }

            //Public parameter controls
            WpfUtil.SetVisibility(this.GetShowHelperButton(), this.parametersButton);
            this.UpdateParameters();

            //Parameter filter
            this.searchBox.Text = string.Empty;
        }

        /// <summary>
        /// Updates available functions to show based on current selection.
        /// </summary>
        private void UpdateFunctions() {
            //Enumerate functions
            if (this.GetFavoriteNames() != null) {
                IEnumerable<string> filtered;
                if (string.IsNullOrEmpty(this.searchBox.Text))
                    filtered = this.GetFavoriteNames();
                else
                    filtered = this.GetFavoriteNames().Where(MatchesFunctionFilter).OrderBy(name => name);

                this.leftSelector.abrg(filtered.OrderBy(name => name).Select(name => new HyperlinkSelectorItem(name)));
            } else {
                this.functionsBorder.Child = new DatasetTitleLabel() { Text = "None", MaxWidth = this.functionsBorder.ActualWidth};
            }
        }

        /// <summary>
        /// Updates available parameters to show based on current selection.
        /// </summary>
        private void UpdateParameters() {
            //Enumerate parameters
            if (!CollectionUtil.IsEnumerableNullOrEmpty(this.GetAvailableParameters())) {
                List<HyperlinkSelectorItem> items = new System.Collections.Generic.List<HyperlinkSelectorItem>();

                IEnumerable<string> filtered;
                if (string.IsNullOrEmpty(this.searchBox.Text))
                    filtered = this.GetAvailableParameters();
                else
                    filtered = this.GetAvailableParameters().Where(this.MatchesParameterFilter);

                foreach (string name in filtered) {
                    ParameterBase parameter = this.GetParameterLookup() != null ? this.GetParameterLookup()(name) : AppShell.ksk().Parameters.FindByName(name);
                    if (parameter != null)
                        items.Add(new HyperlinkSelectorItem(name, ParameterComboBoxItem.GetParameterImage(parameter), description: parameter.Description));
                }

                //Update UI
                this.parameterSelector.abrg(items);
            } else {
                this.parameterSelector.abrh();
            }
        }

        /// <summary>
        /// On expression text changed.
        /// </summary>
        private void OnExpressionTextChanged(object sender, System.EventArgs e) {
            //Update error display
            this.UpdateExpressionState();
        }

        /// <summary>
        /// Count edit requested.
        /// </summary>
        private void OnCountEditRequested(object sender, Morph.CSContracts.CancelObjectEventArgs e) {
            try {
                //Access edited object
                string text = e.Object.ToString();

                //Edit value
                e.Cancel = hh.erh(this.expressionBox, text);
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On expression editing error.
        /// </summary>
        private void OnExpressionError(object sender, ErrorEventArgs e) {
            this.rbx(e.GetException(), e.GetMessage());
        }

        /// <summary>
        /// On count guidance hyperlink clicked.
        /// </summary>
        private void OnCountingGuidanceClicked(object sender, System.Windows.RoutedEventArgs e) {
            AppShell.kum(StringLookup.beh(-1811225588));
        }

        /// <summary>
        /// On location syntax error.
        /// </summary>
        private void OnErrorLocationClicked(object sender, System.Windows.RoutedEventArgs e) {
            int pos = (int)this.errorLink.Tag;
            this.expressionBox.ahbl();
            this.expressionBox.ahbr(pos);
            this.expressionBox.ahbs();
            this.expressionBox.ahbw();
        }

        /// <summary>
        /// Clear expression text.
        /// </summary>
        private void OnClearClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Clear text
            this.expressionBox.Text = string.Empty;
        }

        /// <summary>
        /// On text box text changed.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e) {
            //Update texts above
            if (!string.IsNullOrEmpty(this.searchBox.Text)) {
                this.leftSelector.abrk(StringLookup.beh(-1811225505));
                this.parameterSelector.abrk(!CollectionUtil.IsEnumerableNullOrEmpty(this.GetAvailableParameters()) ? StringLookup.beh(-1811225480) : string.Empty);
            } else {
                this.leftSelector.abrk(string.Empty);
                this.parameterSelector.abrk(string.Empty);
            }

            //Refresh list
            this.UpdateFunctions();
            this.UpdateParameters();
        }

        /// <summary>
        /// On transfer to parameter properties clicked.
        /// </summary>
        private void OnTransferToPropertiesClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Refresh the parameter list while parameters are being edited
            ConnectorParameterProvider.ccq().eob(new EventHandler(this.OnParametersChanged));
            ConfigurationRefresher.aiiy(null);
            ConnectorParameterProvider.ccq().eoc(new EventHandler(this.OnParametersChanged));
        }

        /// <summary>
        /// On parameters changed.
        /// </summary>
        private void OnParametersChanged(object sender, EventArgs e) {
            this.searchBox.Text = string.Empty;
            this.UpdateParameters(); //Setting the text may not trigger the text changed event, so call here just in case
        }

        /// <summary>
        /// On parameter hyerlink picked.
        /// </summary>
        private void OnParameterPicked(object sender, Morph.CSContracts.ObjectEventArgs e) {
            this.InsertText(StringUtil.InBrackets(e.Object.ToString()));
        }

        /// <summary>
        /// On function hyerlink picked.
        /// </summary>
        private void OnFavoritePicked(object sender, Morph.CSContracts.ObjectEventArgs e) {
            this.InsertText(StringUtil.InCurlyBraces(e.Object.ToString()));
        }

        /// <summary>
        /// On side panel expanded.
        /// </summary>
        private void OnSidePanelExpanded(object sender, System.EventArgs e) {
            this.SetSidePanelVisible(true);
        }

        /// <summary>
        /// On side panel collapsed.
        /// </summary>
        private void OnSidePanelCollapsed(object sender, System.EventArgs e) {
            this.SetSidePanelVisible(false);
        }
        #endregion

        #region Place Holders
        /// <summary>
        /// Text for searching place holders changed.
        /// </summary>
        private void OnPlaceHolderSearchChanged(object sender, StringEventArgs e) {
            this.SetAllNames(mm.giv(e.Value));
            this.suggestionList.ItemsSource = this.SearchPlaceHolders(this.searchInput.Text.Trim());
        }

        /// <summary>
        /// After place holder selection changes.
        /// </summary>
        private void OnPlaceHolderSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            //Show description
            if (this.suggestionList.SelectedValue == null)
                this.selectedDescription.Text = string.Empty;
            else
                this.selectedDescription.Text = mm.gix(this.suggestionList.SelectedValue.ToString());

            //Show UI
            WpfUtil.SetVisibility(this.suggestionList.SelectedValue != null, this.selectedHintText);
        }

        /// <summary>
        /// On place holder selector double click.
        /// </summary>
        private void OnPlaceHolderDoubleClick(object sender, ObjectEventArgs e) {
            //Add place holder
            if (this.suggestionList.SelectedValue != null)
                this.InsertText(this.suggestionList.SelectedValue.ToString() + "} ");
        }

        /// <summary>
        /// On place holder selector key down.
        /// </summary>
        private void OnPlaceHolderKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            //Add place holder on space bar
            if (e.Key == System.Windows.Input.Key.Space && this.suggestionList.SelectedValue != null) {
                this.InsertText(this.suggestionList.SelectedValue.ToString() + "} ");
                e.Handled = true;
            }
        }

        /// <summary>
        /// On search text changed.
        /// </summary>
        private void OnPlaceHolderFilterTextChanged(object sender, TextChangedEventArgs e) {
            this.suggestionList.ItemsSource = this.SearchPlaceHolders(this.searchInput.Text.Trim());
        }

        /// <summary>
        /// Searches for place holders.
        /// </summary>
        private IEnumerable<string> SearchPlaceHolders(string filter) {
            //Find place holders 
            return this.GetAllNames().Where(v => v.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0).OrderBy(v => v);
        }

        /// <summary>
        /// On hyperlink navigate.
        /// </summary>
        private void OnHyperlinkClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Access URI
            string uri = (string)this.suggestionList.SelectedItem;

            //Navigate to URL
            AppShell.kuc(uri);
        }
        #endregion

        #region Button Clicks
        /// <summary>
        /// On help button clicked.
        /// </summary>
        private void OnHelpClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Open help
            AppShell.kud();
        }

        /// <summary>
        /// On parameter/function/place holder insertion.
        /// </summary>
        private void OnInsertButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Access clicked button text value
            string text = (string)((System.Windows.Controls.Button)sender).Content;

            //Check for count and multiline string editor triggers
            if (!hh.erh(this.expressionBox, text) && !hh.eri(this.expressionBox, text))
                this.InsertText(text);
            else
                //Focus editor again after an editor was used
                this.expressionBox.ahbw();
        }

        /// <summary>
        /// Current code text box settings button clicked.
        /// </summary>
        private void OnOkClicked(object sender, System.Windows.RoutedEventArgs e) {
            //Update expression
            this.AcceptDialog();
        }
        #endregion

        #region Intellisense
        /// <summary>
        /// Updates UI on text box text change a the caret position.
        /// </summary>
        private void UpdateExpressionState() {
            //Enable like buttons based on changes to text value
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.expressionBox.Text), this.clearButton);

            //Update info bar with current location in expression
            FormulaErrorInfo<string> parseError = Formula.getParseError(this.expressionBox.Text)?.Value;
            if (parseError != null) {
                if (parseError.FormulaLocation != null) {
                    this.errorLink.Tag = parseError.FormulaLocation.StartPosition;
                    this.errorLink.LinkText = parseError.Error;
                    this.errorLink.ToolTip = string.Format(StringLookup.beh(-1811225204), parseError.FormulaLocation.StartPosition);
                    WpfUtil.SetVisibility(true, this.errorLink);
                    WpfUtil.SetVisibility(false, this.errorText);

                    //Mark offending text
                    this.expressionBox.ahbu(parseError.FormulaLocation.StartPosition, parseError.FormulaLocation.EndPosition);
                    this.expressionBox.ahbc();
                } else {
                    this.expressionBox.ahbv();
                    this.errorText.Text = parseError.Error;
                    WpfUtil.SetVisibility(false, this.errorLink);
                    WpfUtil.SetVisibility(true, this.errorText);
                }
            } else {
                this.expressionBox.ahbv();
                WpfUtil.SetVisibility(false, this.errorLink, this.errorText);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Expression to edit.
        /// </summary>
        public string Expression {
            get {
                return this.expressionBox.Text.Trim();
            }
            set {
                this.expressionBox.Text = value;
                this.UpdateExpressionState(); //If the text is the same the event is not triggered so we need to fire this manually
            }
        }

        /// <summary>
        /// Additional (non-expression) information to display above text box.
        /// </summary>
        public string GetLabelText() {
            return this.labelBox.Text;
        }

        /// <summary>
        /// Additional (non-expression) information to display above text box.
        /// </summary>
        public void SetLabelText(string text) {
            this.labelBox.Text = string.IsNullOrEmpty(text) ? this.rbw(StringLookup.beh(-1811163382)) : text;
        }

        /// <summary>
        /// Inserts text into code editor.
        /// </summary>
        private void InsertText(string text) {
            this.expressionBox.ahbi(text);
            this.expressionBox.ahbw();
        }

        /// <summary>
        /// Update expression and persist dialog configuration, and indicate to caller that the dialog was ok-ed.
        /// </summary>
        private void AcceptDialog() {
            this.Expression = this.Expression;
            this.DialogResult = true;
        }

        /// <summary>
        /// Returns a list of parameters based on selection mode.
        /// </summary>
        private IEnumerable<string> GetAvailableParameters() {
            IEnumerable<string> parameters = this.GetParameterNames() ?? AppShell.ksk().Parameters.Names;
            if(this.GetParameterScope() == ParameterScope.ParametersExceptCurrent) {
                parameters = parameters.Where(this.IsOtherParameter);
            }
            return parameters;
        }

        /// <summary>
        /// Indicates if the panel showing available parameters has been made visible or hidden.
        /// </summary>
        private bool IsSidePanelVisible() {
            return this.sidePanelHost.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Sets visibility for panel with available parameters.
        /// </summary>
        private void SetSidePanelVisible(bool visible) {
            WpfUtil.SetVisibility(visible, this.sidePanelHost);
            this.sidePanel.ysu(visible);

            //Update splitter border to match panel visibility
            this.sidePanel.BorderThickness = visible ? new System.Windows.Thickness(1.0, 0.0, 0.0, 1.0) : new System.Windows.Thickness(1.0, 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Width of panel with available parameters, functions, etc.
        /// </summary>
        public string GetLeftColumnWidth() {
            return ConfigurationUtil.GridLengthToString(this.leftColumn.Width);
        }

        /// <summary>
        /// Width of panel with available parameters, functions, etc.
        /// </summary>
        public void SetLeftColumnWidth(string width) {
            ConfigurationUtil.SetGridLengthFromString(width, length => this.leftColumn.Width = length);
        }

        /// <summary>
        /// Height of panel with available parameters and functions.
        /// </summary>
        public string GetBottomRowHeight() {
            return ConfigurationUtil.GridLengthToString(this.bottomRow.Height);
        }

        /// <summary>
        /// Height of panel with available parameters and functions.
        /// </summary>
        public void SetBottomRowHeight(string height) {
            ConfigurationUtil.SetGridLengthFromString(height, this.ApplyBottomRowHeight);
        }

        /// <summary>
        /// Path to the current document for context based menu items.
        /// </summary>
        private string GetDocumentPath() {
            //Return document path
            if (AppShell.ksj() == null) return string.Empty;
            return AppShell.ksj().FilePath;
        }
        #endregion

        #region Enable / Disable Controls
        /// <summary>
        /// Enables/disables controls based on singleton state.
        /// </summary>
        private void UpdateControlStates() {
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetDocumentPath()), this.insertFilePathMenuItem, this.insertRelativePathMenuItem, this.insertDocumentFolderMenuItem);
        }
        #endregion

        #region Context Based Menu Items
        /// <summary>
        /// On current date requested.
        /// </summary>
        private void OnInsertDateClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get date
                System.DateTime? dt = DateTime.Now;
                if(DatePickerDialog.ten(ref dt, this)) {

                    //Make sure date is valid
                    if (dt.HasValue) {
                        this.InsertText("@" + ContractsUtil.FormatDateTimeAsIsoDate((System.DateTime)dt));
                    }
                }
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On absolute path requested.
        /// </summary>
        private void OnInsertAbsolutePathClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get full path
                string path = FileDialogService.ejg(StringLookup.beh(-1811225125), null, StringLookup.beh(-1811258259), null, true, this);

                //Only continue if we have a path
                if (!string.IsNullOrEmpty(path))
                    this.InsertText(StringUtil.InQuotes(path));
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On folder requested.
        /// </summary>
        private void OnInsertFolderClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get folder
                string path = FileDialogService.ejf(StringLookup.beh(-1811225150), false, string.Empty);

                //Only continue if we have a path
                if (!string.IsNullOrEmpty(path))
                    this.InsertText(StringUtil.InQuotes(path));
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On relative path requested.
        /// </summary>
        private void OnInsertRelativePathClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get full path
                string path = FileDialogService.ejg(StringLookup.beh(-1811225125), null, StringLookup.beh(-1811258259), null, true, this);

                //Get relative path
                if (!string.IsNullOrEmpty(path)) {
                    this.InsertText(StringUtil.InQuotes(oj.hgu(path, this.GetDocumentPath())));
                }
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On relative folder requested.
        /// </summary>
        private void OnInsertRelativeFolderClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get folder
                string path = FileDialogService.ejf(StringLookup.beh(-1811225150), false, string.Empty);

                //Get relative path
                if (!string.IsNullOrEmpty(path)) {
                    this.InsertText(StringUtil.InQuotes(oj.hgu(path, this.GetDocumentPath())));
                }
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }

        /// <summary>
        /// On document directory requested.
        /// </summary>
        private void OnInsertDocumentFolderClicked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                //Get path
                if (!string.IsNullOrEmpty(this.GetDocumentPath())) {
                    this.InsertText(StringUtil.InQuotes(System.IO.Path.GetDirectoryName(this.GetDocumentPath())));
                }
            }
            catch (Exception ex) {
                this.rbx(ex, null);
            }
        }
        #endregion

        #region Persisting Configuration
        /// <summary>
        /// Reads dialog configuration from file.
        /// </summary>
        private void ReadConfiguration() {
            //Access configuration
            vk ec = AppShell.kqv().ExpressionDialogConfiguration;

            //Window location and size
            ConfigurationUtil.ReadWindowLocationAndSize(this, ec.jsc(), false);

            //Show parameters filter
            this.SetSidePanelVisible(ec.jse());

            //Other settings
            this.SetLeftColumnWidth(ec.jsg());
            this.SetBottomRowHeight(ec.jsi());
        }

        /// <summary>
        /// Writes dialog configuration to file.
        /// </summary>
        private void WriteConfiguration() {
            //Access configuration
            vk ec = AppShell.kqv().ExpressionDialogConfiguration;

            //Access dialog information
            ConfigurationUtil.SaveWindowLocationAndSize(this, ec.jsc());

            //Write settings
            ec.jsf(this.IsSidePanelVisible());
            ec.jsh(this.GetLeftColumnWidth());
            ec.jsj(this.GetBottomRowHeight());
        }
        #endregion

        #region Window Display Methods
        /// <summary>
        /// Opens up the expression dialog.
        /// </summary>
        public static string EditExpression(string expression, IEnumerable<string> favoriteNames, IEnumerable<string> parameterNames, ParameterScope parameterScope, string currentParameterName, string labelText, Func<string, ParameterBase> parameterLookup, bool showHelperButton) {
            //Open dialog
            ExpressionDialog dlg = new ExpressionDialog() { Expression = expression };
            dlg.SetFavoriteNames(favoriteNames);
            dlg.SetParameterNames(parameterNames);
            dlg.SetParameterScope(parameterScope);
            dlg.SetCurrentParameterName(currentParameterName);
            dlg.SetLabelText(labelText);
            dlg.SetParameterLookup(parameterLookup);
            dlg.SetShowHelperButton(showHelperButton);
            bool? result = dlg.ShowDialog();

            //Return result
            if (result == true) return dlg.Expression;
            else return null;
        }
        #endregion

        #region Non-Dialog Methods
        /// <summary>
        /// Filtering the list of all functions.
        /// </summary>
        private bool MatchesFunctionFilter(string name) {
            return name.IndexOf(this.searchBox.Text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Filtering the list of all parameters.
        /// </summary>
        private bool MatchesParameterFilter(string name) {
            return name.IndexOf(this.searchBox.Text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Filtering the list of all parameters if a valid and different value is given.
        /// Parameters with invalid names or the given parameter will be filtered out.
        /// </summary>
        private bool IsOtherParameter(string name) {
            return !string.IsNullOrWhiteSpace(name) && name != this.GetCurrentParameterName();
        }

        /// <summary>
        /// The callback to actually change the size.
        /// </summary>
        /// <param name="height"></param>
        private void ApplyBottomRowHeight(GridLength height) {
            this.bottomRow.Height = height;
        }
        #endregion
    }
}
