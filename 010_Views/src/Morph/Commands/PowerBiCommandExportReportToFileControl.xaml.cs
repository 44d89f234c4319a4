/*
 * Edits a command that exports a Power BI report to a file by moving the command's settings into
 * WPF controls, letting the user pick a workspace, a report and a page, and writing the edits
 * back. ShowProperties loads the values from the command, resolves the stored report name against
 * the server, and loads the report's page list when a single page is to be exported.
 * GetPropertyChanges records each value that differs from the command, and Apply writes the values
 * to it. Report, _arePagesValid and _ctsPages are shared state. A workspace or report change
 * clears the page choice and marks pages stale, and each new page load cancels the previous one.
 */
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Model;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands
{
    internal partial class PowerBiCommandExportReportToFileControl : CommandEditorBase
    {
        /// <summary>
        /// True once a page list has been loaded for the current report. Workspace or report
        /// changes reset it to false, so the next ShowReportPages fetches the pages again.
        /// </summary>
        private bool _arePagesValid;
        private PowerBiDataConnector _dataConnector;
        /// <summary>
        /// Token source of the most recent page load. ShowPages cancels it and replaces it on each
        /// call, and CancelShowReportPages cancels it.
        /// </summary>
        CancellationTokenSource _ctsPages;

        /// <summary>
        /// Loads reports and report pages; CancelGetReports cancels its report loading.
        /// </summary>
        private readonly PowerBiLoader _powerBiHelper = new();

        public PowerBiCommandExportReportToFileControl(PowerBiCommandExportReportToFile command) : base(command)
        {
            InitializeComponent();

            // The FileExistsOption property casts SelectedIndex straight to FileExistsFailOption,
            // so option positions must line up with the enum's integer values.
            rsFileExistsOption.SetEnumOptionsExcept<FileExistsFailOption>(null);

            // The report picker loads its list through GetReports and stops loading through
            // CancelGetReports.
            txtReport.Configure(GetReports, CancelGetReports, "PowerBi.All.xsd", "PowerBi.All.xsd", Resx.CSMessages.PowerBiPickWorkspaceReports);

            ctlPageTitle.HideTextOption();

            // The export writes this file, so it is not required to exist beforehand.
            ctlFileName.CheckFileExists = false;
        }

        /// <summary>
        /// Report picked by the user or resolved by name from the server; null when none matched or
        /// the workspace changed. Its report type chooses which file type combo is shown, and Apply
        /// writes it to the command.
        /// </summary>
        public PowerBiAssetReportMetadata Report { get; private set; }

        public PowerBiCommandExportReportToFile CastedCommand => (PowerBiCommandExportReportToFile)GetCommand();

        public override async void ShowProperties()
        {
            // first set up filters before loading report pages and filters
            PowerBiFilterCollectionControl.FirstInput = GetMetaDataset();
            PowerBiFilterCollectionControl.ShowProperties();

            WorkspaceDefinition = CastedCommand.WorkspaceDefinition;
            Filters = CastedCommand.Filters.Clone();

            FileName = CastedCommand.FileName.Clone();
            FileExistsOption = CastedCommand.FileExistsOption;
            ExportTimeout = CastedCommand.ExportTimeout;
            cboRenderedFileType.Initialize(CastedCommand.RenderedFileType);
            cboPaginatedFileType.Initialize(CastedCommand.PaginatedFileType);
            ReportName = CastedCommand.ReportName;

            SelectedPageTitle = CastedCommand.SelectedPageTitle.Clone();

            ExportAllPages = CastedCommand.ExportAllPages;

            // The report is resolved before pages are shown so that Report and control visibility
            // are set first; pages are only fetched for single-page export.
            await ResolveReportFromServerIfPossible();

            if (ExportAllPages == false)
                await ShowReportPages();
        }

        private async Task ResolveReportFromServerIfPossible()
        {
            // When the connector is absent or unauthorized, or no report name is stored, Report is
            // left unchanged.
            if (IsDataConnectorValid == false || string.IsNullOrWhiteSpace(CastedCommand.ReportName))
                return;

            var t = await GetReports();
            // A non-null exception in Item2 means the load failed, so Report keeps its current
            // value.
            if (t.Item2 is not null)
                return;

            if (t.Item1 is List<PowerBiAssetReportMetadata> rs)
            {
                // Names match case-insensitively, so a stored "Sales" matches a server report
                // "SALES"; only the first match is used.
                var r = rs.Where(r => StringUtil.AreStringsEqualCaseInsensitive(r.Name, CastedCommand.ReportName))
                    .Take(2)
                    .ToList();
                Report = r.FirstOrDefault();

                // Flags the picker as missing when the workspace has no report of that name, which
                // also hides the file controls.
                txtReport.IsMissing = Report == null;
                SetAvailabilityOfControls();
            }
        }

        public async Task<Tuple<System.Collections.IEnumerable, Exception>> GetReports()
        {
            // Returns the same tuple shape as the loader, with a null list and an exception
            // carrying the workspace failure reason, so callers only need to check Item2.
            if (ctlWorkspaceDefinition.TryGetWorkspaceName(out var workspace, out var failureReason) == false)
                return new Tuple<System.Collections.IEnumerable, Exception>(null, new Exception(Resx.CSMessages.PowerBiWorkspaceDefFailure + failureReason));

            return await _powerBiHelper.LoadReportsAsync(DataConnector, workspace);
        }

        public void CancelGetReports()
        {
            _powerBiHelper?.CancelReports();
        }

        /// <summary>
        /// Both radio handlers call ShowReportPages, which reads ExportAllPages itself to decide
        /// what to show.
        /// </summary>
        private async void rbAllPages_Checked(object sender, RoutedEventArgs e)
        {
            await ShowReportPages();
        }

        private async void rbSelectedPage_Checked(object sender, RoutedEventArgs e)
        {
            await ShowReportPages();
        }

        /// <summary>
        /// A refresh only reloads when no page is selected or the list is stale, as ShowReportPages
        /// decides.
        /// </summary>
        private async void btnRefreshPages_Click(object sender, RoutedEventArgs e)
        {
            await ShowReportPages();
        }

        private async Task ShowReportPages()
        {
            // All pages: any page load in flight is cancelled and the page controls are hidden.
            if (ExportAllPages)
            {
                CancelShowReportPages();
                WpfUtil.SetVisibility(false, tbPageTitle, ctlPageTitle, btnRefreshPages);
            }
            else
            {
                WpfUtil.SetVisibility(true, tbPageTitle, ctlPageTitle, btnRefreshPages);

                // The list is reused while a page is selected and still valid. ShowPages catches
                // its own errors, so this await does not throw.
                if (!SelectedPageTitle.HasValue || !_arePagesValid)
                {
                    CancelShowReportPages();

                    await ShowPages();

                    _arePagesValid = true;
                }
            }

            SetVisibilityOfMessages();
        }

        private async Task ShowPages()
        {
            // Clears the previous message first so an old error is not left visible during the new
            // load.
            lblPageMessage.Text = string.Empty;
            SetVisibilityOfMessages();
            try
            {
                // For a shared workspace the workspace name is passed to the page loader;
                // otherwise an empty string is passed.
                var precedingClause = WorkspaceDefinition.UseSharedWorkspace ?
                    ctlWorkspaceDefinition.GetWorkspaceName() :
                    string.Empty;

                var name = ReportName;
                // With no report name there is nothing to load, so a prompt is shown. The finally
                // block still resets the icon and message visibility.
                if (string.IsNullOrWhiteSpace(name))
                {
                    lblPageMessage.Text = Resx.CSMessages.PowerBiDownloadReport;
                    return;
                }

                // The icon stays active during the load; the finally block deactivates it.
                btnRefreshPages.ActivateIcon();

                // cancel all other report page searches
                _ctsPages?.Cancel();
                _ctsPages = new CancellationTokenSource();
                // ConfigureAwait(true) resumes on the UI thread, which the following control
                // updates need. An OperationCanceledException from a superseded load is ignored
                // below.
                var t = await TaskUtil.AddCancellationAndRun(() => _powerBiHelper.LoadReportPagesAsync(_dataConnector, precedingClause, name), _ctsPages.Token).ConfigureAwait(true);
                // The loader reports failures through Item2; rethrowing routes them to the catch
                // that shows the message.
                if (t?.Item2 is not null)
                    throw t.Item2;

                // Pages are sorted by Order. A null result gives an empty list, which clears the
                // page choices.
                var reportPages = t?.Item1?.Cast<PowerBiReportPageMetadata>()
                    .OrderBy(b => b.Order).ToList() ?? [];

                var pageNames = new List<string>();
                foreach (var p in reportPages)
                {
                    // Prefers the display name and falls back to the internal name when it is
                    // blank.
                    var name1 = string.IsNullOrWhiteSpace(p.DisplayName) ? p.Name : p.DisplayName;
                    pageNames.Add(name1);
                }

                ctlPageTitle.SetListValues(pageNames);

                // Preselects the first page only when no title is set and its type is Unknown, so
                // an existing choice is kept. Example: pages "Overview" and "Detail" with an empty
                // title select "Overview".
                if (pageNames.Count > 0 && !SelectedPageTitle.HasValue && SelectedPageTitle.Type == TypifiedTextType.Unknown)
                    SelectedPageTitle = new TypifiedText(pageNames[0]);
            }
            catch (OperationCanceledException)
            {
                /* Do nothing */
            }
            catch (Exception e)
            {
                lblPageMessage.Text = Resx.CSMessages.PowerBiCantListReportPages + e.Message;
            }
            finally
            {
                btnRefreshPages.DeactivateIcon();
                SetVisibilityOfMessages();
            }
        }

        /// <summary>
        /// Each differing value is recorded with the command, the property name, the old value and
        /// the new value. The workspace and filter controls add their own changes.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            ctlWorkspaceDefinition.CollectChanges(propertyChanges);

            if (!FileName.Equals(CastedCommand.FileName))
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileName), CastedCommand.FileName,
                    FileName);
            if (FileExistsOption != CastedCommand.FileExistsOption)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileExistsOption),
                    CastedCommand.FileExistsOption, FileExistsOption);
            if (RenderedFileType != CastedCommand.RenderedFileType)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.RenderedFileType),
                    CastedCommand.RenderedFileType, RenderedFileType);
            if (PaginatedFileType != CastedCommand.PaginatedFileType)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.PaginatedFileType),
                    CastedCommand.PaginatedFileType, PaginatedFileType);
            if (ExportTimeout != CastedCommand.ExportTimeout)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ExportTimeout),
                    CastedCommand.ExportTimeout, ExportTimeout);
            // A blank name is normalized to empty and compared case-insensitively, so changing
            // only "sales" to "Sales" records no change.
            var reportName = string.IsNullOrWhiteSpace(ReportName) ? string.Empty : ReportName;
            // Without a resolved Report the command's own type is used, so no report type change
            // is recorded.
            var reportType = Report?.PowerBiReportType ?? CastedCommand.ReportType;
            if (!StringUtil.AreStringsEqualCaseInsensitive(CastedCommand.ReportName, reportName))
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ReportName), CastedCommand.ReportName,
                    reportName);
            if (CastedCommand.ReportType != reportType)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ReportType), CastedCommand.ReportType,
                    reportType);
            if (ExportAllPages != CastedCommand.ExportAllPages)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ExportAllPages),
                    CastedCommand.ExportAllPages, ExportAllPages);
            // The page title is only compared for single-page export, matching Apply, which only
            // writes it then.
            if (!ExportAllPages && !SelectedPageTitle.Equals(CastedCommand.SelectedPageTitle))
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.SelectedPageTitle),
                    CastedCommand.SelectedPageTitle, SelectedPageTitle);
            // Filters are compared element by element with PowerBiFilterComparer.
            if (Filters.SequenceEqual(CastedCommand.Filters, new PowerBiFilterComparer()) == false)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Filters), CastedCommand.Filters, Filters);
            PowerBiFilterCollectionControl.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            ctlWorkspaceDefinition.ApplyToDefinition();

            CastedCommand.WorkspaceDefinition = WorkspaceDefinition;
            CastedCommand.FileName = FileName;
            CastedCommand.FileExistsOption = FileExistsOption;

            CastedCommand.RenderedFileType = RenderedFileType;
            CastedCommand.PaginatedFileType = PaginatedFileType;
            CastedCommand.ExportTimeout = ExportTimeout;
            CastedCommand.ExportAllPages = ExportAllPages;
            // When all pages are exported, the command keeps its previous page title.
            if (ExportAllPages == false)
                CastedCommand.SelectedPageTitle = SelectedPageTitle;
            // The filter control applies its state before the collection is assigned to the
            // command.
            PowerBiFilterCollectionControl.Apply();
            CastedCommand.Filters = Filters;
            CastedCommand.ReportName = string.IsNullOrWhiteSpace(ReportName) ? string.Empty : ReportName;
            // ReportType is only updated when a report was resolved or picked.
            if (Report != null)
                CastedCommand.ReportType = Report.PowerBiReportType;
        }

        public void SetAvailabilityOfControls()
        {
            // The file name and file type controls appear only when a report is resolved and not
            // flagged missing.
            var visible = Report is not null && !txtReport.IsMissing;
            WpfUtil.SetVisibility(visible, ctlFileName, tbFileName);

            // The picker action is enabled only with an authorized connector and a valid
            // workspace.
            txtReport.SetActionEnabled(IsDataConnectorValid && ctlWorkspaceDefinition.IsValid());

            var reportType = Report?.PowerBiReportType ?? CastedCommand.ReportType;
            WpfUtil.SetVisibility(visible, tbFileType);
            // Only the combo for the report's type is shown: PowerBiReport shows the rendered
            // types and PaginatedReport shows the paginated types.
            WpfUtil.SetVisibility(visible && reportType == PowerBiReportType.PowerBiReport, cboRenderedFileType);
            WpfUtil.SetVisibility(visible && reportType == PowerBiReportType.PaginatedReport, cboPaginatedFileType);
        }

        private void SetVisibilityOfMessages()
        {
            // The message shows only in single-page mode when it has text. The container is
            // resized because the layout height changes.
            WpfUtil.SetVisibility(!ExportAllPages && !string.IsNullOrEmpty(lblPageMessage.Text), lblPageMessage);
            GetActionContainer().Resize();
        }

        public override void SetDataConnector(PowerBiDataConnector dataConnector)
        {
            base.SetDataConnector(dataConnector);
            // The DataConnector setter also refreshes control availability.
            DataConnector = dataConnector;
            ctlWorkspaceDefinition.DataConnector = dataConnector;
        }

        public override void SetMetaDataset(MetaDataset mds)
        {
            ctlWorkspaceDefinition.SetMetaDataset(mds);
        }

        /// <summary>
        /// Reloads the workspaces and cancels both pending report and page loads.
        /// </summary>
        public override void CancelAsync()
        {
            ctlWorkspaceDefinition.ReloadWorkspaces();
            CancelGetReports();
            CancelShowReportPages();
        }

        private void CancelShowReportPages()
        {
            _ctsPages?.Cancel();
        }

        private void ctlWorkspaceDefinition_PropertyChanged(object sender, EventArgs e)
        {
            // A new workspace invalidates the report. It is cleared along with the page selection,
            // and pages are marked stale.
            Report = null;
            txtReport.Text = string.Empty;
            txtReport.IsMissing = false;

            _arePagesValid = false;
            SelectedPageTitle.Value = string.Empty;

            SetAvailabilityOfControls();
        }

        private void txtReport_ValuePicked(object sender, ObjectEventArgs e)
        {
            // Picks that are not report metadata are ignored.
            if (e.Object is PowerBiAssetReportMetadata r)
            {
                Report = r;
                txtReport.IsMissing = false;

                // A new report makes the old page list and selection meaningless, so both are
                // reset before the next ShowReportPages.
                _arePagesValid = false;
                SelectedPageTitle.Value = string.Empty;

                SetAvailabilityOfControls();
            }
        }

        private void cboRenderedFileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void cboPaginatedFileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #region Properties

        public event EventHandler PropertyChanged;

        public string ReportName
        {
            get => txtReport.Text;
            set => txtReport.Text = value;
        }

        private TypifiedPath FileName
        {
            get => ctlFileName.TypifiedPath;
            set => ctlFileName.SetTypifiedPathWithColumnNames(value, CastedCommand?.Action?.FirstInput);
        }

        private FileExistsFailOption FileExistsOption
        {
            get => (FileExistsFailOption)rsFileExistsOption.SelectedIndex;
            set => rsFileExistsOption.SelectedIndex = (int)value;
        }

        private PowerBiWorkspaceDefinition WorkspaceDefinition
        {
            get => ctlWorkspaceDefinition.GetWorkspaceDefinition();
            set => ctlWorkspaceDefinition.SetWorkspaceDefinition(value);
        }

        private PowerBiRenderedExportFileType RenderedFileType
        {
            get => cboRenderedFileType.SelectedEnumValue<PowerBiRenderedExportFileType>();
            set => cboRenderedFileType.SelectedValue = value;
        }

        private PowerBiPaginatedExportFileType PaginatedFileType
        {
            get => cboPaginatedFileType.SelectedEnumValue<PowerBiPaginatedExportFileType>();
            set => cboPaginatedFileType.SelectedValue = value;
        }

        private PowerBiFilterCollection Filters
        {
            get => PowerBiFilterCollectionControl.Items;
            set
            {
                PowerBiFilterCollectionControl.Items = null;
                PowerBiFilterCollectionControl.Items = value;
            }
        }

        private bool ExportAllPages
        {
            // The value is read only from rbAllPages; the setter keeps the two radio buttons in
            // opposite states.
            get => rbAllPages.IsChecked.Value;
            set
            {
                rbAllPages.IsChecked = value;
                rbSelectedPage.IsChecked = !value;
            }
        }

        private TypifiedText SelectedPageTitle
        {
            get => ctlPageTitle.TypifiedText;
            set => ctlPageTitle.SetValueWithColumns(value, GetMetaDataset());
        }

        private int ExportTimeout
        {
            get => numExportTimeout.GetValueAsInt().Value;
            set => numExportTimeout.Value = value;
        }

        public PowerBiDataConnector DataConnector
        {
            get => _dataConnector;
            set
            {
                _dataConnector = value;
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Report resolution and the picker action depend on this being true.
        /// </summary>
        private bool IsDataConnectorValid => DataConnector is not null && DataConnector.WasAuthorized;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Forwards changes from the filter control to this control's PropertyChanged subscribers.
        /// </summary>
        private void ctlFilters_PropertyChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(e);
        }

        #endregion
    }
}
