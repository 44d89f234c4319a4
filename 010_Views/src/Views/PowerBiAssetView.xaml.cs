using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    /// <summary>
    /// Interaction logic for PowerBiAssetView.xaml
    /// </summary>
    internal sealed partial class PowerBiAssetView : CatalogResultControl
    {
        private const int LIMIT_FILTERS = 10;

        private string reportId = string.Empty, assetId = string.Empty;
        private bool needsRetrieveColumns = true;

        public PowerBiAssetView()
        {
            InitializeComponent();

            filtersList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        ///    The current report id
        /// </summary>
        public string GetReportId()
        {
            return reportId;
        }

        /// <summary>
        ///    Sets the current report id
        /// </summary>
        private void SetReportId(string id)
        {
            reportId = id;
        }

        /// <summary>
        ///    The last asset id that columns were retrieved for
        /// </summary>
        public string GetAssetId()
        {
            return assetId;
        }

        /// <summary>
        ///    Sets the current asset id
        /// </summary>
        private void SetAssetId(string id)
        {
            assetId = id;
        }

        /// <summary>
        ///    The associated data connector if any
        /// </summary>
        public PowerBiDataConnector DataConnector { get; private set; }

        /// <summary>
        ///    Gets the real asset result
        /// </summary>
        public PowerBiAssetResult? GetAssetResult()
        {
            return GetAccessPoint() as PowerBiAssetResult;
        }

        public override string GetTitle()
        {
            return "PowerBiAssetView";
        }

        /// <summary>
        ///    Evaluates the page that is populated and updates the UI and internals accordingly
        /// </summary>
        public override async void OnActivatedAsync(CatalogItemViewBase page)
        {
            if (page is not PowerBiAssetPage assetPage)
            {
                return;
            }

            // Dashboards cannot carry filters, so this check comes before the report name and
            // metadata checks.
            if (assetPage.GetTargetType() == PowerBiAssetTargetType.Dashboard)
            {
                statusMessage.Text = "Select a valid Workspace Report";
            }
            else if (string.IsNullOrEmpty(assetPage.GetReportName()))
            {
                statusMessage.Text = "Enter a Report name";
            }
            else if (assetPage.GetReportMetadata()?.SupportsFiltersInUrl == false)
            {
                statusMessage.Text = "Selected Report does not support filters in URL";
            }
            else
            {
                statusMessage.Text = string.Empty;

                if (assetPage.GetReportName() != GetAssetId())
                {
                    // Columns are fetched again only when the report name differs from the last
                    // asset id; a failed retrieval leaves the flag set so the next activation
                    // retries.
                    needsRetrieveColumns = true;
                }

                SetReportId(assetPage.IsWorkspaceEnabled() ? assetPage.GetWorkspaceName() : string.Empty);
                SetAssetId(assetPage.GetReportName());
                DataConnector = assetPage.DataConnector;

                SetValues();
            }

            // Filters can be edited only for a report target whose metadata does not report lack
            // of URL filter support; unknown metadata (null) still enables them.
            WpfUtil.EnableControls(assetPage.GetTargetType() == PowerBiAssetTargetType.Report && assetPage.GetReportMetadata()?.SupportsFiltersInUrl != false, filtersList);
            // Runs on every activation, including the early status-message branches, so the status
            // text visibility always matches the message just set.
            AddFilterControls();

            // Awaited after the UI is updated, so the page is already usable while columns load;
            // an exception here has no caller to catch it because the method is async void.
            if (needsRetrieveColumns)
            {
                await RetrieveColumnNamesAsync();
            }
        }

        /// <summary>
        ///    Retrieves the report columns and shows their types on the filter controls
        /// </summary>
        private async Task RetrieveColumnNamesAsync()
        {
            if (DataConnector == null || string.IsNullOrEmpty(GetAssetId()))
            {
                return;
            }

            var loader = new PowerBiLoader();

            WpfUtil.SetVisibility(true, loadingIndicator);
            WpfUtil.SetVisibility(false, filtersPanel, columnsView);

            // clear any previous content
            columnsView.SetContent(null, null, string.Empty);

            // The report id is passed as empty when the workspace is not enabled, so the loader
            // receives whatever SetReportId last stored.
            var result = await loader.LoadReportColumnsAsync(DataConnector, GetReportId(), GetAssetId(), false);
            // Item2 carries the error content shown in the columns view; Item1 is only read when
            // it is null.
            if (result.Item2 != null)
            {
                columnsView.SetContent(result.Item2, null, string.Empty);
            }
            else
            {
                if (result.Item1 is List<PowerBiAssetColumnMetadata> columnMetadata)
                {
                    // for each of the items that have names
                    foreach (var item in GetFilters())
                    {
                        if (string.IsNullOrEmpty(item.Name))
                        {
                            continue;
                        }

                        // get its control
                        var control = WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, item, ResourceStrings.ResolveString(548643059), true);
                        if (control == null)
                        {
                            continue;
                        }

                        // and sets its type
                        var metadata = columnMetadata.SingleOrDefault(b => b.QualifiedName == control.GetNameText());
                        control.ShowColumnType(metadata?.DataType);
                    }
                }

                // a successful retrieval so we don't need a new one for next time
                needsRetrieveColumns = false;
            }

            WpfUtil.SetVisibility(false, loadingIndicator);
            WpfUtil.SetVisibility(true, filtersPanel);
            // The columns view stays visible only when it was given error text, so a successful
            // load leaves it hidden.
            WpfUtil.SetVisibility(columnsView.HasText(), columnsView);
        }

        /// <summary>
        ///    Populates the filters from the asset result
        /// </summary>
        public override async void RefreshFiltersAsync()
        {
            if (GetAssetResult() is { } accessPoint)
            {
                // A copy of the asset's filters is shown, so edits stay in the UI until
                // ApplyFilters writes them back.
                SetFilters(new ObservableCollection<PowerBiAssetFilter>(accessPoint.Filters));

                // With no saved filters there are no names to type, so the column lookup is
                // skipped.
                if (!CollectionUtil.IsListNullOrEmpty(accessPoint.Filters))
                {
                    await RetrieveColumnNamesAsync();
                }
            }
        }

        /// <summary>
        ///    Writes the filters from the UI back to the asset result
        /// </summary>
        public override void ApplyFilters()
        {
            if (GetAssetResult() == null)
            {
                return;
            }

            // Each control first copies its edited text into its filter object; the whole list
            // then replaces the asset's filters, including filters whose container was never
            // found.
            foreach (var filter in GetFilters())
            {
                WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, filter, ResourceStrings.ResolveString(548643059), true)?.ApplyToFilter();
            }

            GetAssetResult().Filters = GetFilters().ToList();
        }

        /// <summary>
        ///    Validates each filter and that the filter names are unique
        /// </summary>
        public override bool Validate(Action? onError = null)
        {
            foreach (var filter in GetFilters())
            {
                var control = WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, filter, ResourceStrings.ResolveString(548643059), true);
                // A filter without a generated control is skipped rather than treated as invalid.
                if (control != null && !control.TryValidate(onError))
                {
                    return false;
                }
            }

            // Uniqueness is checked on the names typed in the controls, after every individual
            // filter has passed its own check.
            if (!ValidationHelper.ValidateUnique(GetFilterNames(), new Func<string, Control>(FindFilterControl), ResourceStrings.ResolveString(548549257), ResourceStrings.ResolveString(548549303), null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///    The names entered in the filter controls
        /// </summary>
        private List<string> GetFilterNames()
        {
            var names = new List<string>();
            foreach (var filter in GetFilters())
            {
                var control = WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, filter, ResourceStrings.ResolveString(548643059), true);
                if (control != null)
                {
                    names.Add(control.GetNameText());
                }
            }

            return names;
        }

        /// <summary>
        ///    Finds the filter control with the specified name
        /// </summary>
        private PowerBiAssetFilterControl FindFilterControl(string name)
        {
            foreach (var filter in GetFilters())
            {
                var control = WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, filter, ResourceStrings.ResolveString(548643059), true);
                if (control?.GetNameText() == name)
                {
                    return control;
                }
            }

            return null;
        }

        /// <summary>
        ///    Passes the connector and the current ids to each filter control
        /// </summary>
        private void SetValues()
        {
            foreach (var filter in GetFilters())
            {
                var control = WpfUtil.FindItemControl<PowerBiAssetFilterControl>(filtersList, filter, ResourceStrings.ResolveString(548643059), true);
                if (control != null)
                {
                    control.DataConnector = DataConnector;
                    control.SetFilterValue(GetAssetId());
                    // The asset id goes to SetFilterValue and the report id to SetFilterName, in
                    // that pairing.
                    control.SetFilterName(GetReportId());
                }
            }
        }

        /// <summary>
        ///    Sets up the filter controls once their containers are generated
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            // Filter controls exist only once containers are generated, so SetValues run before
            // this point finds no controls and is repeated here.
            if (filtersList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SetValues();
            }
        }

        /// <summary>
        ///    Add a new filter
        /// </summary>
        private void AddFilterButton_Click(object sender, RoutedEventArgs e)
        {
            GetFilters().Add(new PowerBiAssetFilter());
            AddFilterControls();
        }

        /// <summary>
        ///    Remove filter
        /// </summary>
        private void RemoveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the filter object it belongs to; removal relies on reference
            // equality within the collection.
            GetFilters().Remove((PowerBiAssetFilter)((Morph.Controls.ImageButton)sender).Tag);
            AddFilterControls();
        }

        /// <summary>
        ///    Refreshes the visibility and state of the filter controls
        /// </summary>
        private void AddFilterControls()
        {
            WpfUtil.SetVisibility(statusMessage.HasText(), statusMessage);
            WpfUtil.SetVisibility(!IsAnyFilters(), noFiltersText);
            WpfUtil.SetVisibility(IsAnyFilters(), filtersList);
            // With LIMIT_FILTERS at 10 the add button is disabled once the tenth filter exists,
            // e.g. 9 filters still allow one more.
            WpfUtil.EnableControls(IsLessThanLimit(), addFilterButton);
        }

        /// <summary>
        ///    Are there any filters
        /// </summary>
        private bool IsAnyFilters()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetFilters());
        }

        /// <summary>
        ///    Is there room for another filter
        /// </summary>
        private bool IsLessThanLimit()
        {
            return GetFilters().Count < LIMIT_FILTERS;
        }

        /// <summary>
        ///    Yields the filters being presented. Allows user to change these prior to performing an operation
        /// </summary>
        public ObservableCollection<PowerBiAssetFilter> GetFilters()
        {
            // This cast assumes ItemsSource was set through SetFilters; before that it returns
            // null and callers that enumerate it would fail.
            return (ObservableCollection<PowerBiAssetFilter>)filtersList.ItemsSource;
        }

        /// <summary>
        ///    Sets the filters to be presented in the UI
        /// </summary>
        public void SetFilters(ObservableCollection<PowerBiAssetFilter> filters)
        {
            // Clearing ItemsSource first forces the list to regenerate its containers even when
            // the same collection is assigned again, which in turn raises StatusChanged and
            // SetValues.
            filtersList.ItemsSource = null;
            filtersList.ItemsSource = filters;

            AddFilterControls();
        }
    }
}
