/*
 * Edits the ConditionIn held by a condition token in one of three modes: values picked from loaded
 * data (InList), a typed NotInList cell set, or the name of a multiple-choice parameter. On load,
 * the condition's values are held in local cell sets, the mode selector is set from the
 * condition's list type, and only the panels for that mode are shown. Switching modes only toggles
 * panels and reloads the in-list editor. The condition is written only by SaveChanges on OK, which
 * stores the chosen mode's data and clears the rest. ShowConditionListDialog shows the window
 * modally and returns the keep-values flag and value mode through ref parameters on success.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ConditionListWindow.xaml
    /// </summary>
    internal sealed partial class ConditionListWindow : DialogWindowBase
    {
        public ConditionListWindow()
        {
            this.InitializeComponent();

            this.Loaded += delegate
            {
                try {
                    WpfUtil.RemoveWindowMinimizeButton(this);
                    WpfUtil.RemoveWindowMaximizeButton(this);
                    valuesEditor.Reset();
                    
                    columnNameBox.Text = GetConditionToken().Column.Name;

                    // The setter selects an index in listTypeSelector by casting the enum, so the
                    // selector's item order must match the ConditionListType values.
                    ListControlType = GetConditionIn().ListType;

                    //Cache the values locally and then do operations on the cached values,
                    //That way you are not always changing the condition list when choosinging between lists in the dialog
                    if (ListControlType == ConditionListType.InList)
                        listInValues = GetConditionIn().Values;
                    else if (ListControlType == ConditionListType.NotInList)
                        listNotInValues = GetConditionIn().Values;

                    //Get the values and update the control
                    if (ListControlType == ConditionListType.InList)
                    {
                        UpdateListInControl();
                    }
                    else if (ListControlType == ConditionListType.NotInList)
                        cellSetListBox.SetItems(StringCollection.FromCellSet(listNotInValues));

                    //Initialize parameters
                    parameterCombo.ParametersProvider = GetValueSource();
                    // Outside parameter mode the combo is initialized with a null name, so no
                    // parameter is preselected.
                    this.ParameterName = (ListControlType == ConditionListType.InParameter) ? GetConditionIn().ParameterName : null;
                    SetNoValuesOption(GetConditionIn().ParameterWithNoValuesOption);

                    UpdateControlVisibility();
                }
                catch (Exception ex) {
                    HandleError(ex, null);
                }
            };
            // These steps run in the constructor, before Loaded fires, so the list box has its
            // data services and the option combo has its enum entries before the Loaded handler
            // selects values in them.
            cellSetListBox.SetDataServices(AppShell.GetDataServices());
            parameterCombo.NewParameterType = typeof(MultipleChoiceParameter);
            noValuesOptionCombo.FillWithEnum<ConditionInParameterWithNoValuesOption>();
        }

        /// <summary>
        /// Holds the condition's values at load time when its list type is InList; otherwise it
        /// stays an empty set. It is what the in-list editor is filled with.
        /// </summary>
        private CellSet listInValues = new CellSet();
        /// <summary>
        /// Holds the condition's values at load time when its list type is NotInList; it is used
        /// only to fill cellSetListBox on load.
        /// </summary>
        private CellSet listNotInValues = new CellSet();
        private ConditionToken conditionToken;
        private ColumnFormat columnFormat;
        private ParameterProvider valueSource;
        private Func<ConditionToken, bool, Task<Dataset>> dataLoader;
        private Action onClosing;
        private string errorPrefix = string.Empty;
        /// <summary>
        /// Set to true by OnKeepCurrentValues and never cleared; it reaches the caller only when
        /// the dialog returns true.
        /// </summary>
        private bool keepCurrentValues;
        private bool valueMode;

        public ConditionToken GetConditionToken() { return conditionToken; }
        private void SetConditionToken(ConditionToken value) { conditionToken = value; }

        public ColumnFormat GetColumnFormat() { return columnFormat; }
        private void SetColumnFormat(ColumnFormat value) { columnFormat = value; }

        public ParameterProvider GetValueSource() { return valueSource; }
        private void SetValueSource(ParameterProvider value) { valueSource = value; }

        public Func<ConditionToken, bool, Task<Dataset>> GetDataLoader() { return dataLoader; }
        private void SetDataLoader(Func<ConditionToken, bool, Task<Dataset>> value) { dataLoader = value; }

        public Action GetOnClosing() { return onClosing; }
        private void SetOnClosing(Action value) { onClosing = value; }

        public string GetErrorPrefix() { return errorPrefix; }
        private void SetErrorPrefix(string value) { errorPrefix = value; }

        public bool GetKeepCurrentValues() { return keepCurrentValues; }
        private void SetKeepCurrentValues(bool value) { keepCurrentValues = value; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // CancelChanges calls the caller's callback only when the editor has no pending edits;
            // exceptions are ignored so closing proceeds.
            try { CancelChanges(); valuesEditor.Dispose(); }
            catch (Exception) { }
        }

        private ConditionListType ListControlType
        {
            // Converts the selector index straight to the enum, so index 0 maps to the first
            // ConditionListType value, and so on.
            get { return (ConditionListType)(listTypeSelector.GetSelectedIndex()); }
            set { listTypeSelector.SetSelectedIndex((int)value); }
        }

        private void UpdateControlVisibility()
        {
            WpfUtil.SetVisibility(ListControlType == ConditionListType.InList, this.listTypeGrid);
            WpfUtil.SetVisibility(ListControlType == ConditionListType.NotInList, cellSetPanel);
            WpfUtil.SetVisibility(ListControlType == ConditionListType.InParameter, parameterPanel);
            // In parameter mode, the combo, its label and the no-values option appear only when at
            // least one parameter exists; otherwise the no-parameters text and
            // parameterValuesPanel are shown instead.
            WpfUtil.SetVisibility(ListControlType == ConditionListType.InParameter && parameterCombo.HasSomeParameters(), parameterCombo, parameterLabel, noValuesOptionCombo);
            WpfUtil.SetVisibility(ListControlType == ConditionListType.InParameter && !parameterCombo.HasSomeParameters(), noParametersText, parameterValuesPanel);

            // The add, clear and copy buttons follow the list box's dirty state, and
            // valueListPanel is enabled only while it has a selection.
            WpfUtil.EnableControls(cellSetListBox.IsDirty(), addButton, clearValuesButton, copyValuesButton);
            WpfUtil.EnableControls(cellSetListBox.HasSelection(), valueListPanel);
        }
        private Task<Dataset> GetData()
        {
            return GetDataLoader()?.Invoke(GetConditionToken(), valueMode);
        }

        private void CancelChanges()
        {
            if (!valuesEditor.HasUnsavedChanges() && !valuesEditor.IsEditing())
                GetOnClosing()?.Invoke();
        }

        private void SwitchListControlSelection(object sender, EventArgs e)
        {
            UpdateControlVisibility();
            // The in-list editor is reloaded only when it has no unsaved changes and is not
            // editing, so switching back to InList does not overwrite pending edits.
            if (ListControlType == ConditionListType.InList)
            {
                if (!valuesEditor.HasUnsavedChanges() && !valuesEditor.IsEditing())
                {
                    UpdateListInControl();
                }
            }
            else if (ListControlType == ConditionListType.NotInList)
            {
                // Leaving for NotInList may run the caller's closing callback through
                // CancelChanges even though the dialog stays open.
                this.CancelChanges();
                okButton.IsEnabled = true;
            }
            else
            {
                // In parameter mode OK is enabled without checks; readiness is tested later by
                // ListInParameterIsReady when OK is clicked.
                okButton.IsEnabled = true;
            }
        }

        private void UpdateListInControl()
        {
            if (GetDataLoader() == null)
            {
                // With no loader, the editor gets the cached values and a null dataset, and the OK
                // button is left as it is.
                valuesEditor.SetItems(listInValues, (Dataset)null, GetConditionToken().Column.Name, GetColumnFormat());
            }
            else
            {
                try
                {
                    // OK stays disabled until the editor's list-loaded event fires.
                    okButton.IsEnabled = false;
                    WpfUtil.SetVisibility(false, this.errorText);
                    WpfUtil.SetVisibility(true, this.valuesEditor);
                    // As in the single-value dialog, the empty-list message follows the combo's
                    // selection.
                    valuesEditor.SetNoRowsMessage(IsValueModeSelected() ? StringLookup.Get(-1811169293) : StringLookup.Get(-1811169334));
                    valuesEditor.SetItems(listInValues, GetData, GetConditionToken().Column.Name, GetColumnFormat());
                }
                catch (Exception ex) { this.UpdateListInError(ex.Message); }
            }
        }

        private void UpdateListInError(string message)
        {
            // Builds the same prefix, separator and message text as the single-value dialog, then
            // hides the editor in favour of the error text.
            if (!string.IsNullOrEmpty(GetErrorPrefix())) message = GetErrorPrefix() + StringLookup.Get(-1811185763) + message;

            errorText.Text = message;
            WpfUtil.SetVisibility(true, errorText);
            WpfUtil.SetVisibility(false, valuesEditor);

            okButton.IsEnabled = false;

        }

        private void OnListInEditingDone(object sender, StringEventArgs e)
        {
            valueMode = IsValueModeSelected();
            // valueMode is refreshed from the combo first, so the reload asks the loader for the
            // newly chosen mode.
            this.UpdateListInControl();
        }

        private void OnKeepCurrentValues(object sender, EventArgs e) { SetKeepCurrentValues(true); }

        private void OnListInListLoaded(object sender, EventArgs e) { okButton.IsEnabled = true; }

        private void OnListInCancelChanges(object sender, StringEventArgs e) { this.UpdateListInError(e.Value); }

        public bool IsValueModeSelected() { return modeCombo.SelectedIndex == 0; }

        public void SetValueModeSelected(bool value)
        {
            modeCombo.SelectedIndex = (value) ? 0 : 1;
            valueMode = value;
        }

        /// <summary>
        /// The as cast yields null when the condition is not a ConditionIn; the callers then throw,
        /// and in the Loaded handler that exception goes to HandleError.
        /// </summary>
        private ConditionIn GetConditionIn() { return GetConditionToken().Condition as ConditionIn; }

        private void OnListInParameterNameTextChanged(object sender, EventArgs e)
        {
            this.UpdateControlVisibility();
        }

        private void OnListNotInFilterChange(object sender, EventArgs e)
        {
            this.UpdateControlVisibility();
        }

        private async void OnListNotInAddClick(object sender, RoutedEventArgs e)
        {
            // The add dialog receives the default locale from the current application preferences.
            await cellSetListBox.AddDialog(AppShell.GetCurrent().Preferences.GetDefaultLocale());
        }

        private void OnListNotInEditClick(object sender, RoutedEventArgs e)
        {
            cellSetListBox.EditDialog();
        }

        private void OnListNotInDeleteClick(object sender, RoutedEventArgs e)
        {
            cellSetListBox.DeleteDialog();
        }

        private void OnListNotInClearClick(object sender, RoutedEventArgs e)
        {
            cellSetListBox.ClearDialog();
        }

        private void OnListInValuesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is enabled according to whether a parameter name is selected, not according to
            // the value selection itself.
            okButton.IsEnabled = !string.IsNullOrEmpty(this.ParameterName);
        }

        private void Clk_NewParameter(object sender, RoutedEventArgs e)
        {
            ParameterBase param = ParameterDialogs.ShowNewParameter(GetConditionToken().Column.Name, 
                typeof(MultipleChoiceParameter), 
                string.Empty,
                this.GetValueSource(), this);

            // A null result means no parameter was created, so the current selection and panels
            // stay as they are.
            if (param != null)
            {
                // The new parameter is selected by name, and the panels are refreshed so the
                // parameter combo can replace the no-parameters text.
                this.ParameterName = param.Name;
                this.UpdateControlVisibility();
            }
        }


        public string ParameterName
        {
            get { return parameterCombo.SelectedValue; }
            set
            {
                // Each assignment re-initializes the combo for MultipleChoiceParameter with the
                // given name as its selection.
                parameterCombo.Initialize(typeof(MultipleChoiceParameter), value);
            }
        }

        /// <summary>
        /// Casts the combo index to the enum, so the combo's item order must match the
        /// ConditionInParameterWithNoValuesOption values.
        /// </summary>
        public ConditionInParameterWithNoValuesOption GetNoValuesOption() { return (ConditionInParameterWithNoValuesOption)noValuesOptionCombo.SelectedIndex; }
        public void SetNoValuesOption(ConditionInParameterWithNoValuesOption value) { noValuesOptionCombo.SelectedIndex = (int)value; }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the parameter choice is not ready, nothing is saved and the dialog stays
                // open.
                if (ListInParameterIsReady())
                {
                    SaveChanges();
                }
            }
            catch (Exception ex) { HandleError(ex, null); }
        }

        private bool ListInParameterIsReady()
        {
            // In any mode other than InParameter this is true at once; in InParameter mode the
            // combo does the check and is given a lookup message.
            return ListControlType != ConditionListType.InParameter || this.parameterCombo.IsEveryThingReady(StringLookup.Get(-1811169435), null);
        }

        /// <summary>
        /// Save it to the the underlying object
        /// </summary>
        private void SaveChanges()
        {
            // Each branch below sets both Values and ParameterName, so the condition only keeps
            // data for the list type that was chosen.
            // If the commit is refused, this returns before DialogResult is set, so the
            // dialog stays open. ListType is assigned only after the commit succeeds.
            if (ListControlType == ConditionListType.NotInList && !cellSetListBox.CommitChanges(StringLookup.Get(-1811171179), StringLookup.Get(-1811195604), null))
                return;
            this.GetConditionIn().ListType = ListControlType;

            //Also get the changes from the list control
            if (ListControlType == ConditionListType.InList)
            {
                // The values come from the editor's current items, not from the cached
                // listInValues.
                GetConditionIn().Values = valuesEditor.GetItems();
                GetConditionIn().ParameterName = String.Empty;
            }
            else if (ListControlType == ConditionListType.NotInList)
            {
                    // The commit was already checked above, before ListType was assigned.
                    // The flag passed to ToCellSet is true only for string columns.
                    GetConditionIn().Values = cellSetListBox.GetItems().ToCellSet(GetConditionToken().Column.Type == DbColumnType.StringType);
                    GetConditionIn().ParameterName = String.Empty;
            }
            else
            {
                // Parameter mode stores an empty value set, so the condition holds only the
                // parameter name and the no-values option.
                GetConditionIn().Values = new CellSet();
                GetConditionIn().ParameterName = ParameterName;
                GetConditionIn().ParameterWithNoValuesOption = GetNoValuesOption();
            }

            this.DialogResult = true; //This closes the window
        }

        /// <summary>
        /// SaveChanges has already written to the token's condition before this returns true; the
        /// ref arguments are updated only on that path.
        /// </summary>
        public static bool ShowConditionListDialog(ConditionToken token, ColumnFormat columnFormat, ParameterProvider valueSource, Func<ConditionToken, bool, Task<Dataset>> dataLoader, Action onClosing, string errorPrefix, Window owner, ref bool keepCurrentValues, ref bool valueMode)
        {
            ConditionListWindow dialog = new ConditionListWindow();
            dialog.SetConditionToken(token);
            dialog.SetColumnFormat(columnFormat);
            dialog.SetValueSource(valueSource);
            dialog.SetDataLoader(dataLoader);
            dialog.SetOnClosing(onClosing);
            dialog.SetErrorPrefix(errorPrefix);
            dialog.Owner = owner;
            dialog.SetValueModeSelected(valueMode);

            // A window closed without DialogResult being set makes ShowDialog return false, so
            // keepCurrentValues and valueMode stay as the caller passed them.
            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                keepCurrentValues = dialog.GetKeepCurrentValues();
                valueMode = dialog.IsValueModeSelected();
            }
            return result;
        }
    }
}
