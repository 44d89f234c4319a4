/*
 * Edits an "in list" condition on a column in a modal window with three modes chosen by the
 * list-type selector: values picked from a fetched list, values typed into a manual list, or a
 * multiple-choice parameter. On load the window reads the condition's list type and values into
 * the matching mode. Switching modes toggles grids and buttons through SetAvailabilityOfControls,
 * starts a fetch for List mode, and cancels a running fetch for Manual mode. Accept writes the
 * values, parameter settings and list type into the ConditionIn held by the token, so the caller
 * sees the change through that shared object. Only the explicit-change flag and the pre-filter
 * choice go back through ref arguments.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls.CellSelectors;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using Views;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace Morph.Conditions
{
    internal partial class ConditionInDialog : DialogWindowBase
    {
        /// <summary>
        /// The pre-filter flag passed to the fetch callback; the PreFilterValues setter sets it,
        /// and it is copied from the control before each refetch.
        /// </summary>
        private bool _preFilterValues;

        public string GetValuesErrorDescription { get; private set; } = string.Empty;

        /// <summary>
        /// List mode's starting set, passed to the value list in ShowListValues; it is filled from
        /// the condition on load only when the stored type is List, and otherwise stays empty.
        /// </summary>
        private CellSet _listValues = new CellSet();
        /// <summary>
        /// Manual mode's values, filled from the condition only when the stored type is Manual and
        /// loaded into ctlManual as strings.
        /// </summary>
        private CellSet _manualValues = new CellSet();

        public ConditionInDialog()
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            tsListType.AddItems(System.Enum.GetNames(typeof(ConditionListType)));
            // The list editor offers no ItemsChanged event to hook in the page, only this method.
            ctlManual.AddItemsChangedHandler(ctlValues_ItemsChanged);
            // Parameters created from the combo are of the same multiple-choice type that
            // ParameterName and btnAddParameter_Click use.
            cboParameter.NewParameterType = typeof(MultipleChoiceParameter);
            // ParameterWithNoValuesOption casts the selected index straight to
            // ConditionInParameterWithNoValuesOption, so the option order here must follow that
            // enum.
            rsNoValuesOption.SetEnumOptionsExcept<ConditionInParameterWithNoValuesOption>(null);
        }

        public ConditionToken ConditionToken { get; private set; }
        public ColumnFormat ColumnFormat { get; private set; }
        public ParameterEditorBase ParametersProvider { get; private set; }

        public Func<ConditionToken, bool, Task<Dataset>>? GetValuesCallback { get; private set; }
        public Action? CancelGetValuesCallback { get; private set; }
        /// <summary>
        /// Set by any selection change in the value list, and returned to the caller only if the
        /// dialog is accepted.
        /// </summary>
        public bool IsDataChangedExplicit { get; private set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.NoResize;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // CancelGetValues invokes the cancel callback only while a fetch is still running,
                // not after it finished or failed.
                CancelGetValues();
                ctlValues.Dispose();
            }
            catch (Exception ex)
            {
                Loggers.App.Verbose(ex, "OnClosing");
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ctlValues.SetListAutoSize();
                tbColumn.Text = ConditionToken.Column.Name;
                ListType = Condition.ListType;
                // Only the stored mode's set is taken from the condition, so switching to the
                // other list mode starts empty.
                if (ListType == ConditionListType.List)
                {
                    _listValues = Condition.Values;
                }
                else if (ListType == ConditionListType.Manual)
                {
                    _manualValues = Condition.Values;
                }
                // Only List mode fetches on load; Manual mode fills its editor from the stored
                // set, and Parameter mode is set up through the combo below.
                if (ListType == ConditionListType.List)
                {
                    ShowListValues();
                }
                else if (ListType == ConditionListType.Manual)
                {
                    ctlManual.SetItems(StringCollection.FromCellSet(_manualValues));
                }
                cboParameter.ParametersProvider = ParametersProvider;
                // Outside Parameter mode the combo is initialized with null instead of the stored
                // name.
                ParameterName = ListType == ConditionListType.Parameter ? Condition.ParameterName : null;
                ParameterWithNoValuesOption = Condition.ParameterWithNoValuesOption;
                // Runs last, so cboParameter.HasItems reflects the combo after its provider and
                // selection are set.
                SetAvailabilityOfControls();
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(ListType == ConditionListType.List, gridList);
            WpfUtil.SetVisibility(ListType == ConditionListType.Manual, gridManual);
            WpfUtil.SetVisibility(ListType == ConditionListType.Parameter, gridParameter);
            // The combo and the no-values option appear only when parameters exist; with an empty
            // combo, Parameter mode shows tbNoParameters and btnAddParameter instead.
            WpfUtil.SetVisibility(ListType == ConditionListType.Parameter && cboParameter.HasItems, cboParameter, tbNoValuesOption, rsNoValuesOption);
            WpfUtil.SetVisibility(ListType == ConditionListType.Parameter && !cboParameter.HasItems, tbNoParameters, btnAddParameter);
            // Copy, clear and reorder need at least one manual item, and paste needs clipboard
            // text; ctlManual_CanPasteChanged and ctlValues_ItemsChanged call back here to recheck
            // both.
            WpfUtil.EnableControls(ctlManual.HasItems(), btnCopy, btnClear, btnReorder);
            WpfUtil.EnableControls(ctlManual.ClipboardHasText(), btnPaste);
        }

        private Task<Dataset>? GetValues()
        {
            // The value list keeps this method and calls it for each fetch, so a refetch picks up
            // the current _preFilterValues.
            return GetValuesCallback?.Invoke(ConditionToken, _preFilterValues);
        }

        private void CancelGetValues()
        {
            // A fetch counts as running while the list is neither calculated nor in error.
            if (!ctlValues.IsCalculated && !ctlValues.IsGetDataError)
            {
                CancelGetValuesCallback?.Invoke();
            }
        }

        private void tsListType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
            if (ListType == ConditionListType.List)
            {
                // When the list has already been calculated or has failed, switching back to List
                // shows it as it was, without fetching again.
                if (!ctlValues.IsCalculated && !ctlValues.IsGetDataError)
                {
                    ShowListValues();
                }
            }
            else if (ListType == ConditionListType.Manual)
            {
                // Leaving for Manual cancels a running fetch, and OK is enabled because manual
                // values are checked later in Accept.
                CancelGetValues();
                btnOK.IsEnabled = true;
            }
            else
            {
                // Parameter mode enables OK even with no parameter chosen; Validate catches a
                // missing name.
                btnOK.IsEnabled = true;
            }
        }

        private ConditionListType ListType
        {
            // The selected index equals the enum value, because the tabs were added in enum order
            // in the constructor.
            get => (ConditionListType)tsListType.SelectedIndex;
            set => tsListType.SelectedIndex = (int)value;
        }

        private void ShowListValues()
        {
            if (GetValuesCallback == null)
            {
                // With no callback, the list shows only _listValues with no dataset, and OK and
                // the message label are left as they were.
                ctlValues.Initialize(_listValues, (Dataset)null, ConditionToken.Column.Name, ColumnFormat);
                return;
            }
            try
            {
                btnOK.IsEnabled = false;
                WpfUtil.SetVisibility(false, lblMessage);
                WpfUtil.SetVisibility(true, ctlValues);
                // The progress text follows the control, which matches the field whenever the
                // change came through rsPreFilter_SelectionChanged or the PreFilterValues setter.
                ctlValues.SetProgressText(PreFilterValues ? ConditionPreFilterDialog.PrefilterProgressText : ConditionPreFilterDialog.NoPrefilterProgressText);
                // Setup errors go to ShowListErrorMessage here; fetch errors arrive through
                // ctlValues_GetDataError, and OK comes back on through
                // ctlValues_ProcessingCompleted.
                ctlValues.Initialize(_listValues, GetValues, ConditionToken.Column.Name, ColumnFormat);
            }
            catch (Exception ex)
            {
                ShowListErrorMessage(ex.Message);
            }
        }

        private void ShowListErrorMessage(string msg)
        {
            if (!string.IsNullOrEmpty(GetValuesErrorDescription))
            {
                msg = GetValuesErrorDescription + "\r\n" + msg;
            }
            lblMessage.Text = msg;
            WpfUtil.SetVisibility(true, lblMessage);
            WpfUtil.SetVisibility(false, ctlValues);
            // The list is hidden and OK disabled; switching to Manual or Parameter enables OK
            // again.
            btnOK.IsEnabled = false;
        }

        private void rsPreFilter_SelectionChanged(object sender, StringEventArgs e)
        {
            _preFilterValues = PreFilterValues;
            ShowListValues();
        }

        private void ctlValues_SelectionChanged(object sender, EventArgs e)
        {
            IsDataChangedExplicit = true;
        }

        private void ctlValues_ProcessingStarted(object sender, EventArgs e)
        {
            // OK is disabled between ProcessingStarted and ProcessingCompleted, so a
            // half-processed list cannot be accepted.
            btnOK.IsEnabled = false;
        }

        private void ctlValues_ProcessingCompleted(object sender, EventArgs e)
        {
            btnOK.IsEnabled = true;
        }

        private void ctlValues_GetDataError(object sender, StringEventArgs e)
        {
            ShowListErrorMessage(e.Value);
        }

        public bool PreFilterValues
        {
            // Index 0 means pre-filtering is on; any other index means off.
            get => rsPreFilter.SelectedIndex == 0;
            set
            {
                rsPreFilter.SelectedIndex = value ? 0 : 1;
                _preFilterValues = value;
            }
        }

        /// <summary>
        /// All reads and writes of values, list type and parameter settings go through this cast of
        /// the token's condition, so Accept changes the caller's condition in place.
        /// </summary>
        private ConditionIn Condition => ConditionToken.Condition as ConditionIn;

        private void ctlValues_ItemsChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlManual_CanPasteChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private async void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            // The decimal separator comes from the user's configured preferences.
            await ctlManual.PasteFromClipboardAsync(Global.Configuration.Preferences.GetDecimalSeparator());
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Items are copied to the clipboard separated by CRLF line breaks.
            ctlManual.CopyItems("\r\n");
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ctlManual.ClearItems();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            ctlManual.EditItemsInDialog();
        }

        private void cboParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK follows whether a parameter name is currently selected.
            btnOK.IsEnabled = !string.IsNullOrEmpty(ParameterName);
        }

        private void btnAddParameter_Click(object sender, RoutedEventArgs e)
        {
            var parameter = AddParameterDialog.ShowAddParameterDialog(ConditionToken.Column.Name, typeof(MultipleChoiceParameter), string.Empty, ParametersProvider, this);
            if (parameter != null)
            {
                // Selecting the new parameter and refreshing the controls makes the combo and the
                // no-values option replace the no-parameters notice.
                ParameterName = parameter.Name;
                SetAvailabilityOfControls();
            }
        }

        public string ParameterName
        {
            get => cboParameter.SelectedValue;
            // Setting the name re-initializes the combo for multiple-choice parameters with that
            // name as the selection.
            set => cboParameter.Initialize(typeof(MultipleChoiceParameter), value);
        }

        public ConditionInParameterWithNoValuesOption ParameterWithNoValuesOption
        {
            get => (ConditionInParameterWithNoValuesOption)rsNoValuesOption.SelectedIndex;
            set => rsNoValuesOption.SelectedIndex = (int)value;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Accept can still return without closing when the manual values fail their own
                // check.
                if (Validate())
                {
                    Accept();
                }
            }
            catch (Exception ex)
            {
                DialogWindowBase.ReportError(ex, null);
            }
        }

        private bool Validate()
        {
            // Only parameter mode has a required field to check here; manual values are validated
            // inside Accept. A missing parameter name is told under the caption ConditionIn's own check gives it.
            return ListType != ConditionListType.Parameter || cboParameter.ValidateRequired("Parameter", null);
        }

        private void Accept()
        {
            // The list type is written only after manual validation, so if that validation fails,
            // the condition keeps its old type and values.
            if (ListType == ConditionListType.List)
            {
                // List mode saves the selected values and clears the parameter name, leaving the
                // no-values option unchanged.
                Condition.Values = ctlValues.Values;
                Condition.ParameterName = string.Empty;
            }
            else if (ListType == ConditionListType.Manual)
            {
                if (!ctlManual.Validate("Condition", "Value", null))
                {
                    return;
                }
                // Text columns pass true to ToCellSet and every other column type passes false.
                Condition.Values = ctlManual.GetItems().ToCellSet(ConditionToken.Column.Type == DbColumnType.Text);
                Condition.ParameterName = string.Empty;
            }
            else
            {
                // Parameter mode stores an empty value set together with the chosen parameter name
                // and no-values option.
                Condition.Values = new CellSet();
                Condition.ParameterName = ParameterName;
                Condition.ParameterWithNoValuesOption = ParameterWithNoValuesOption;
            }
            Condition.ListType = ListType;
            DialogResult = true;
        }

        public static bool ShowConditionInDialog(ConditionToken conditionToken, ColumnFormat columnFormat, ParameterEditorBase parametersProvider, Func<ConditionToken, bool, Task<Dataset>>? getValuesCallback, Action? cancelGetValuesCallback, string getValuesErrorDescription, Window owner, ref bool isDataChangedExplicit, ref bool preFilterValues)
        {
            var dialog = new ConditionInDialog
            {
                ConditionToken = conditionToken,
                ColumnFormat = columnFormat,
                ParametersProvider = parametersProvider,
                GetValuesCallback = getValuesCallback,
                CancelGetValuesCallback = cancelGetValuesCallback,
                GetValuesErrorDescription = getValuesErrorDescription,
                Owner = owner,
                PreFilterValues = preFilterValues
            };
            // Accept is the only place that changes the condition or sets DialogResult, so a
            // cancelled dialog leaves the condition and both ref arguments unchanged.
            var result = dialog.ShowDialog().Value;
            if (result)
            {
                isDataChangedExplicit = dialog.IsDataChangedExplicit;
                preFilterValues = dialog.PreFilterValues;
            }
            return result;
        }
    }
}
