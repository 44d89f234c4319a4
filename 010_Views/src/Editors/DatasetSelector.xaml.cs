/*
 * A user control for picking a Power BI dataset name, with a picker whose item list is fetched
 * asynchronously on demand. The host supplies three callbacks: a cancellation source, an
 * authorization check and the current workspace name. GetDatasets combines them with the data
 * connector to query the workspace and return the dataset names in sorted order. Edits in the
 * picker raise ValueChanged, but values pushed in through SetTypifiedText do not, because a flag
 * suppresses the notification. The picker's search button is enabled only when the connector is
 * authorized, the host reports authorization and a typified text exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.DataDriverConfigProperty;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;

namespace Editors
{
    /// <summary>
    /// Interaction logic for DatasetSelector.xaml
    /// </summary>
    internal sealed partial class DatasetSelector : UserControl
    {
        public DatasetSelector()
        {
            InitializeComponent();

            // The picker has to be set up before its mode, help text and item provider are
            // configured.
            _pickDataset.InitGui();
            _pickDataset.SetPickMode(PickMode.Pick);
            // The help text is built once here from the label's value at construction time. Later
            // label changes only go through ApplyCaption.
            _pickDataset.SetHelpMiniString(HelpDictionary.UseTabHelpCaption + DatasetControlLabel);
            // The picker calls GetDatasets to fill its list, so each query uses the connector,
            // workspace and cancellation callbacks current at that moment.
            _pickDataset.SetItemsProvider(GetDatasets);
        }

        /// <summary>
        /// The default label comes from the Dataset display name. ApplyCaption runs only when the
        /// value changes, so the caption and PropertyName are not set while the default is still in
        /// place.
        /// </summary>
        public static readonly DependencyProperty DatasetControlLabelProperty =
            DependencyProperty.Register(
                name: nameof(DatasetControlLabel),
                propertyType: typeof(string),
                ownerType: typeof(DatasetSelector),
                typeMetadata: new FrameworkPropertyMetadata(
                    defaultValue: StructuredControlProperty.Dataset.GetDisplayNameOrEmpty(),
                    flags: FrameworkPropertyMetadataOptions.AffectsMeasure,
                    propertyChangedCallback: (d, e) => ((DatasetSelector)d).ApplyCaption()));

        public Func<CancellationTokenSource> GetCancellationTokenSourceProvider()
        {
            return _getCurrentCancellationTokenSource;
        }

        /// <summary>
        /// The provider is invoked on every GetDatasets call, so the host can hand out a fresh
        /// source per query. A null provider or a null source means the query runs with
        /// CancellationToken.None.
        /// </summary>
        public void SetCancellationTokenSourceProvider(Func<CancellationTokenSource> value)
        {
            _getCurrentCancellationTokenSource = value;
        }

        public Func<bool> GetIsAuthorizedProvider()
        {
            return _isPbLoginControlUsed;
        }

        /// <summary>
        /// When this provider is null, UpdateEnabledState treats it as not authorized.
        /// </summary>
        public void SetIsAuthorizedProvider(Func<bool> value)
        {
            _isPbLoginControlUsed = value;
        }

        public Func<string> GetWorkspaceNameProvider()
        {
            return _getWorkspace;
        }

        /// <summary>
        /// A null provider or a null result makes GetDatasets return null without querying. An
        /// empty string selects the user's own workspace.
        /// </summary>
        public void SetWorkspaceNameProvider(Func<string> value)
        {
            _getWorkspace = value;
        }

        public MetaDataset GetDataset()
        {
            return _metaDataset;
        }

        /// <summary>
        /// The dataset is passed along whenever the typified text is resolved or assigned.
        /// </summary>
        public void SetDataset(MetaDataset value)
        {
            _metaDataset = value;
        }

        public string DatasetControlLabel
        {
            get { return (string)GetValue(DatasetControlLabelProperty); }
            set { SetValue(DatasetControlLabelProperty, value); }
        }

        private string GetHelpMiniString() => DatasetControlLabel + HelpDictionary.UseTab;

        public bool IsValid()
        {
            return _pickDataset.ValidateTypesafessIfDifferent(DatasetControlLabel, null);
        }

        public void UpdateEnabledState()
        {
            bool hasAuthorized = GetIsAuthorizedProvider()?.Invoke() ?? false;
            // The button is enabled only when all three hold. For example, if the connector is
            // authorized and the provider returns true but no typified text is set, the button
            // stays disabled.
            _pickDataset.SetGoFindButtonEnabled(HasWasAuthorized() && hasAuthorized && GetTypifiedText() != null);
        }

        private void ApplyCaption()
        {
            _captionLabel.Text = DatasetControlLabel;
            // The property name is the label with spaces removed, so "Sales Dataset" becomes
            // "SalesDataset".
            _pickDataset.PropertyName = DatasetControlLabel.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Returns null after showing an error when the resolved text is null or empty, or when
        /// resolving throws. Callers must treat null as "no dataset".
        /// </summary>
        public string GetTypifiedTextValue()
        {
            try
            {
                var dataset = _pickDataset.TypifiedText.GetTextValue(
                    Morph.Global.Module.Parameters,
                    GetDataset());

                if (string.IsNullOrEmpty(dataset))
                {
                    DialogHelper.ShowError(DatasetControlLabel + " has not been selected yet", this);
                    return null;
                }

                return dataset;
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError("An error occurred when retrieving the Dataset for " + DatasetControlLabel + " - " + ex.Message, this);
                return null;
            }
        }

        private void OnPickDatasetTextSetChanged(object sender, EventArgs e)
        {
            // Set only while SetTypifiedText runs, so programmatic assignments do not raise
            // ValueChanged.
            if (_isInternalChangeToTextSet)
                return;
            UpdateEnabledState();
            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when the connector is unauthorized, no workspace is given, the query is
        /// cancelled or it fails. An empty list is still returned as a list, after an error
        /// message.
        /// </summary>
        private async Task<List<string>> GetDatasets()
        {
            if (!HasWasAuthorized())
                return null;

            var selectedWorkspace = GetWorkspaceNameProvider()?.Invoke();

            if (selectedWorkspace == null)
                return null;

            try
            {
                // Cancellation capability
                var cts = GetCancellationTokenSourceProvider()?.Invoke();

                var pbuih = new PowerBiUIHelper(_dataConnector);

                // An empty workspace name maps to the user's own workspace. Any other name is
                // looked up by name.
                WorkspaceId workspaceId = !string.IsNullOrEmpty(selectedWorkspace)
                    ? new WorkspaceId.NamedWorkspace(selectedWorkspace)
                    : WorkspaceId.My;

                // The wait cursor is cleared after the await, in the general error handler and
                // when the query is cancelled.
                Mouse.OverrideCursor = Cursors.Wait;

                // The wait cursor is reset on success and in both catch blocks, so it is cleared
                // whichever way the await ends.
                var result = await pbuih.GetDatasetsListAsync(workspaceId, cts?.Token ?? CancellationToken.None);

                Mouse.OverrideCursor = null;

                // Only the names are kept, sorted with the default string comparer.
                var datasets = result.Select(dataset => dataset.Name).OrderBy(ds => ds).ToList();

                if (CollectionUtil.IsListNullOrEmpty(datasets))
                {
                    DialogHelper.ShowError("The workspace " + DatasetControlLabel + " had no datasets.", this);
                }

                return datasets;
            }
            catch (OperationCanceledException)
            {
                // Cancelling does not end as an error.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exc)
            {
                Mouse.OverrideCursor = null;

                DialogHelper.ShowError("The " + DatasetControlLabel + " connector failed to query workspaces: " + exc.Message, this);
            }

            return null;
        }

        public TypifiedText GetTypifiedText()
        {
            return _pickDataset.TypifiedText;
        }

        /// <summary>
        /// The flag suppresses ValueChanged while the picker changes its text. The enabled state is
        /// then refreshed once for the new value.
        /// </summary>
        public void SetTypifiedText(TypifiedText value)
        {
            _isInternalChangeToTextSet = true;

            _pickDataset.SetTypifiedText(value, GetDataset());

            _isInternalChangeToTextSet = false;

            UpdateEnabledState();
        }

        public GridLength TypeSafeTextBoxWidth
        {
            get { return _colWidth.Width; }
            set { _colWidth.Width = value; }
        }

        public PowerBiDataConnector DataConnector
        {
            get { return _dataConnector; }
            set
            {
                // A new connector can change authorization, so the button state is recomputed.
                _dataConnector = value;
                UpdateEnabledState();
            }
        }

        /// <summary>
        /// False when no connector has been assigned yet.
        /// </summary>
        private bool HasWasAuthorized() => _dataConnector != null && _dataConnector.WasAuthorized;

        public event EventHandler ValueChanged;
        protected void RaiseValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);

        /// <summary>
        /// True only for the duration of SetTypifiedText.
        /// </summary>
        private bool _isInternalChangeToTextSet;

        private Func<CancellationTokenSource> _getCurrentCancellationTokenSource;

        private Func<bool> _isPbLoginControlUsed;

        private Func<string> _getWorkspace;

        private MetaDataset _metaDataset;

        // Data connector, used for data drivers.
        private PowerBiDataConnector _dataConnector;
    }
}
