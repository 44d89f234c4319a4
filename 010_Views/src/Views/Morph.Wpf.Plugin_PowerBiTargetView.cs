/*
 * A WPF editor page for a Power BI asset target: the user picks a Power BI connector, chooses a
 * report or dashboard target and can scope it to a workspace. LoadFromCatalogItem copies the
 * stored PowerBiAssetResult into the controls, and SaveToCatalogItem copies the control values
 * back. ValidateInput checks only the selectors that apply to the current workspace toggle and
 * target type. The three selectors load their lists through one shared DataConnectorLoader field.
 * RefreshAssets runs when the connector changes, when a report target is loaded and on retry. It
 * uses its own loader to check whether the entered workspace, report or dashboard names still
 * exist, and marks the ones it cannot find as missing.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.DataConnectors;
using Morph.DataDrivers.PowerBi.Model;
using Morph.Wpf.Common.Controls;
using Morph.Wpf.Common.Utils;
using System.Threading.Tasks;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;

namespace Views
{
	/// <summary>
	/// Describes a Power BI asset target.
	/// </summary>
	internal sealed partial class PowerBiAssetPage : CatalogItemPageBase
	{
		/// <summary>
		/// Metadata of the report matched by RefreshAssets or picked in ReportSelector. It is null
		/// when the last lookup found no match.
		/// </summary>
		private PowerBiAssetReportMetadata reportMetadata;

		/// <summary>
		/// Shared by the three selector load callbacks and by the cancel methods. RefreshAssets
		/// creates its own loader instead, so cancelling through this field does not reach that
		/// check.
		/// </summary>
		private readonly DataConnectorLoader loader = new();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="setup"></param>
		/// <param name="result"></param>
		public PowerBiAssetPage(CatalogItem setup, CatalogResultBase result) : base(setup, result)
		{
			InitializeComponent();
			// Each selector gets its load callback and the method that cancels the matching load
			// on the shared loader.
			WorkspaceSelector.Configure(LoadWorkspaceNamesAsync, BeginLoading, "BuildPowerBiTargetErrorTitle", "BuildPowerBiTargetError", string.Empty);
			ReportSelector.Configure(async () =>
			{
				// Reports are scoped to the workspace only while the toggle is on; otherwise an
				// empty name is passed to the loader.
				var workspaceName = IsWorkspaceEnabled() ? GetWorkspaceName() : string.Empty;
				return await loader.LoadReportsAsync(DataConnector, workspaceName);
			}, EndLoading, "BuildPowerBiReportTargetErrorTitle", "BuildPowerBiReportTargetError", StringTable.ResolveString(548613903));
			DashboardSelector.Configure(LoadDashboardNamesAsync, ResetDashboardLoading, "BuildPowerBiDashboardTargetErrorTitle", "BuildPowerBiDashboardTargetError", string.Empty);

			// The retry action on the error banner reruns the existence check.
			ErrorStatus.SetAction("ActionRetry", 75, OnRetryClick);
		}

		/// <summary>
		/// The power bi data connector.
		/// </summary>
		public PowerBiDataConnector DataConnector { get; private set; }

		public PowerBiAssetReportMetadata GetReportMetadata()
		{
			return reportMetadata;
		}

		private void SetReportMetadata(PowerBiAssetReportMetadata metadata)
		{
			reportMetadata = metadata;
		}

		/// <summary>
		/// Gets the target.
		/// </summary>
		/// <returns></returns>
		public PowerBiAssetResult GetAssetResult()
		{
			// A null result passes through the cast as null, which LoadFromCatalogItem tests for.
			// A result of another type throws InvalidCastException.
			return (PowerBiAssetResult)GetResult();
		}

		public override bool IsAlwaysEnabled()
		{
			return true;
		}

		public override string GetEditorTitle()
		{
			return "Target-Powerbi";
		}

		/// <summary>
		/// Initializes the view.
		/// </summary>
		public override void LoadFromCatalogItem()
		{
			if(GetAssetResult() is not null)
			{
				ConnectorComboBox.Initialize("DataSource-Download-PowerBi", null, GetAssetResult().ConnectorName, initialiseToFirstConnector: true);
			}
			else
			{
				// With no stored result there is nothing to restore, so only the visibility is
				// refreshed from the current control state.
				UpdateVisibility();
				return;
			}

			// The target type is set first because the branches below read it back through
			// GetTargetType. The workspace name is restored only when the stored flag is on.
			SetTargetType(GetAssetResult().TargetType);
			SetWorkspaceEnabled(GetAssetResult().UseWorkspace);
			if(IsWorkspaceEnabled())
			{
				SetWorkspaceName(GetAssetResult().WorkspaceName);
			}

			if(GetTargetType() == PowerBiAssetTargetType.Report)
			{
				SetReportName(GetAssetResult().ReportName);
				// Only report targets get an existence check on load; a dashboard name is restored
				// unchecked. RefreshAssets returns early while DataConnector is still null.
				RefreshAssets();
			}
			else if(GetTargetType() == PowerBiAssetTargetType.Dashboard)
			{
				SetDashboardName(GetAssetResult().DashboardName);
			}
			UpdateVisibility();
		}

		/// <summary>
		/// Updates setup.
		/// </summary>
		public override void SaveToCatalogItem()
		{
			// The connector name is written only for a real selection, so choosing the empty item
			// keeps the previously saved name.
			if(DataConnector != null && ConnectorComboBox.GetSelectedItem() != ConnectorComboBox.GetEmptyItem())
			{
				GetAssetResult().ConnectorName = DataConnector.Name;
			}
			GetAssetResult().TargetType = GetTargetType();
			GetAssetResult().UseWorkspace = IsWorkspaceEnabled();
			// Fields for a switched-off workspace or for the other target type are never cleared
			// here. They keep whatever was saved before.
			if(IsWorkspaceEnabled())
			{
				GetAssetResult().WorkspaceName = GetWorkspaceName();
			}

			if(GetTargetType() == PowerBiAssetTargetType.Report)
			{
				GetAssetResult().ReportName = GetReportName();
			}
			else if(GetTargetType() == PowerBiAssetTargetType.Dashboard)
			{
				GetAssetResult().DashboardName = GetDashboardName();
			}
		}

		/// <summary>
		/// Checks whether parameters are correct.
		/// </summary>
		/// <param name="onInvalidParameter">Called when invalid parameter encountered.</param>
		/// <returns>True if parameters are valid, false otherwise.</returns>
		public override bool ValidateInput(Action onInvalidParameter = null)
		{
			// Checks run in order and return at the first failure, so later selectors are not
			// validated once an earlier one fails.
			if(!ConnectorComboBox.ValidateSelection("InvalidSourceConnector", onInvalidParameter))
			{
				return false;
			}

			if(IsWorkspaceEnabled() && !WorkspaceSelector.ValidateInput("PleaseSelectPowerBiWorkspace", false, onInvalidParameter, false))
			{
				return false;
			}

			if(GetTargetType() == PowerBiAssetTargetType.Report && !ReportSelector.ValidateInput("PleaseSelectPowerBiReport", false, onInvalidParameter, false))
			{
				return false;
			}

			if(GetTargetType() == PowerBiAssetTargetType.Dashboard && !DashboardSelector.ValidateInput("PleaseSelectPowerBiDashboard", false, onInvalidParameter, false))
			{
				return false;
			}

			return true;
		}

		public override void ReleaseResources()
		{
			// Cancels workspace, report and dashboard loads still in flight before the base class
			// releases the page.
			BeginLoading();
			EndLoading();
			ResetDashboardLoading();

			base.ReleaseResources();
		}

		private void OnConnectorError(object sender, ErrorEventArgs e)
		{
			ShowConnectionError(e.GetException());
		}

		private void OnConnectorErrorCleared(object sender, EventArgs e)
		{
			ShowConnectionError(null);
		}

		private void OnConnectorSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RefreshDataConnector();
			RefreshAssets();
		}

		private void OnTargetTypeChanged(object sender, StringEventArgs e)
		{
			UpdateVisibility();
		}

		private void OnUseWorkspaceChanged(object sender, RoutedEventArgs e)
		{
			UpdateVisibility();
		}

		private void OnWorkspaceSelected(object sender, ObjectEventArgs e)
		{
			// Only a string payload clears the missing flag; any other payload leaves it as it
			// was.
			if(e.Object is string)
			{
				WorkspaceSelector.IsMissing = false;
			}
		}

		private void OnDashboardSelected(object sender, ObjectEventArgs e)
		{
			if(e.Object is string)
			{
				DashboardSelector.IsMissing = false;
			}
		}

		private void OnReportSelected(object sender, ObjectEventArgs e)
		{
			// Keeps the chosen report's metadata so GetReportMetadata reflects the user's pick
			// without another lookup.
			if(e.Object is PowerBiAssetReportMetadata report)
			{
				SetReportMetadata(report);
				ReportSelector.IsMissing = false;
			}
		}

		private void OnRetryClick(object sender, RoutedEventArgs e)
		{
			RefreshAssets();
		}

		private void UpdateVisibility()
		{
			WpfUtil.SetVisibility(IsWorkspaceEnabled(), WorkspaceSelector);
			WpfUtil.SetVisibility(GetTargetType() == PowerBiAssetTargetType.Report, ReportLabel, ReportSelector);
			WpfUtil.SetVisibility(GetTargetType() == PowerBiAssetTargetType.Dashboard, DashboardLabel, DashboardSelector);

			// Selector actions stay disabled until the chosen connector reports a successful
			// authorization.
			WorkspaceSelector.SetActionEnabled(IsAuthorized());
			ReportSelector.SetActionEnabled(IsAuthorized());
			DashboardSelector.SetActionEnabled(IsAuthorized());
		}

		/// <summary>
		/// Called when authorization error has been occurred.
		/// </summary>
		/// <param name="exception">The exception.</param>
		private void ShowConnectionError(Exception exception)
		{
			ConnectionStatus.ShowException(exception, null, string.Empty);
			// The banner is shown only when ShowException left text behind; passing null clears
			// the text and therefore hides it.
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(ConnectionStatus.Text), ConnectionStatus);
		}

		/// <summary>
		/// Gets whether use workspace.
		/// </summary>
		/// <returns></returns>
		public bool IsWorkspaceEnabled()
		{
			// Value throws InvalidOperationException if the toggle is ever in its indeterminate
			// (null) state.
			return ((ToggleButton)UseWorkspaceToggle).IsChecked.Value;
		}

		/// <summary>
		/// Sets whether to use workspace.
		/// </summary>
		/// <param name="useWorkspace"></param>
		public void SetWorkspaceEnabled(bool useWorkspace)
		{
			((ToggleButton)UseWorkspaceToggle).IsChecked = new bool?(useWorkspace);
		}

		/// <summary>
		/// Gets the workspace name.
		/// </summary>
		/// <returns></returns>
		public string GetWorkspaceName()
		{
			return WorkspaceSelector.Text;
		}

		/// <summary>
		/// Sets the workspace name.
		/// </summary>
		/// <param name="workspaceName"></param>
		public void SetWorkspaceName(string workspaceName)
		{
			WorkspaceSelector.Text = workspaceName;
		}

		/// <summary>
		/// Gets the report name.
		/// </summary>
		/// <returns></returns>
		public string GetReportName()
		{
			return ReportSelector.Text;
		}

		/// <summary>
		/// Sets the report name.
		/// </summary>
		/// <param name="reportName"></param>
		public void SetReportName(string reportName)
		{
			ReportSelector.Text = reportName;
		}

		/// <summary>
		/// Gets the dashboard name.
		/// </summary>
		/// <returns></returns>
		public string GetDashboardName()
		{
			return DashboardSelector.Text;
		}

		/// <summary>
		/// Sets the dashboard name.
		/// </summary>
		/// <param name="dashboardName"></param>
		public void SetDashboardName(string dashboardName)
		{
			DashboardSelector.Text = dashboardName;
		}

		/// <summary>
		/// Gets the report target type.
		/// </summary>
		/// <returns></returns>
		public PowerBiAssetTargetType GetTargetType()
		{
			// The combo index is cast straight to the enum, so item order must match the enum
			// values. With nothing selected the index is -1, which matches neither Report nor
			// Dashboard and so hides both selectors.
			var i = (int)TargetTypeSelector.SelectedIndex;
			return (PowerBiAssetTargetType)i;
		}

		/// <summary>
		/// Sets the report target type.
		/// </summary>
		/// <param name="targetType"></param>
		public void SetTargetType(PowerBiAssetTargetType targetType)
		{
			TargetTypeSelector.SelectedIndex = (int)targetType;
		}

		/// <summary>
		/// Gets the Power Bi Data Connector from the selection combobox.
		/// </summary>
		private void RefreshDataConnector()
		{
			try
			{
				// If this throws, DataConnector keeps its previous value, the exception message
				// replaces the status text, and the finally block still updates visibility.
				DataConnector = ConnectorComboBox.GetDataConnector<PowerBiDataConnector>();
				ConnectionStatus.Text = IsAuthorized() ? "AuthorizationPowerBiSucceeded" : string.Empty;
			}
			catch(Exception ex)
			{
				ConnectionStatus.Text = ex.Message;
			}
			finally
			{
				UpdateVisibility();
			}
		}

		/// <summary>
		/// Checks whether Power Bi has been connected successfully.
		/// </summary>
		/// <returns>True if authorized, false otherwise.</returns>
		private bool IsAuthorized()
		{
			return DataConnector != null && DataConnector.WasAuthorized;
		}

		/// <summary>
		/// Checks that the selected Power Bi workspace, report and dashboard still exist.
		/// </summary>
		private async void RefreshAssets()
		{
			if(DataConnector == null)
			{
				return;
			}

			// A fresh loader, independent of the field, so cancelling selector loads does not
			// abort this check.
			var util = new DataConnectorLoader();
			// The error banner is cleared first so that HasMessage below reflects only this run.
			// The connect prompt stays visible until all checks finish.
			WpfUtil.SetVisibility(true, ConnectPrompt);
			ErrorStatus.ShowException(null, null, string.Empty);
			WpfUtil.SetVisibility(false, ErrorStatus);

			var workspaceName = IsWorkspaceEnabled() ? GetWorkspaceName() : string.Empty;

			if(!string.IsNullOrEmpty(workspaceName))
			{
				// Item2 carries a load error and Item1 the list. The workspace is checked only
				// when the toggle is on and a name is entered.
				var listWorkspacesResponse = await util.LoadWorkspacesAsync(DataConnector);

				if(listWorkspacesResponse.Item2 != null)
				{
					ErrorStatus.ShowException(listWorkspacesResponse.Item2, null, string.Empty);
				}
				else if(listWorkspacesResponse.Item1 is List<string> workspaceCollection)
				{
					// The match ignores case, so a saved "Sales" is found when the service lists
					// "sales".
					WorkspaceSelector.IsMissing = !workspaceCollection.Any(s => s.AreStringsEqualCaseInsensitive(workspaceName));
				}
			}

			// Skipped once the workspace step recorded an error, so one failure stops the later
			// lookups.
			if(!ErrorStatus.HasMessage() && GetTargetType() == PowerBiAssetTargetType.Report && !string.IsNullOrEmpty(GetReportName()))
			{
				var listReportsResponse = await util.LoadReportsAsync(DataConnector, workspaceName);

				if(listReportsResponse.Item2 != null)
				{
					ErrorStatus.ShowException(listReportsResponse.Item2, null, string.Empty);
				}
				else
				{
					if(listReportsResponse.Item1 is List<PowerBiAssetReportMetadata> reportCollection)
					{
						try
						{
							// SingleOrDefault yields null when no report matches and throws when
							// two match case-insensitively, e.g. "Sales" and "SALES". In that case
							// the error is shown and the earlier metadata is kept.
							SetReportMetadata(reportCollection.SingleOrDefault(r => r.Name.AreStringsEqualCaseInsensitive(GetReportName())));
						}
						catch(InvalidOperationException ex)
						{
							ErrorStatus.ShowException(ex, null, string.Empty);
						}
					}
				}

				// The flag is derived from the stored metadata. After a load error it therefore
				// reflects the metadata from an earlier lookup or pick.
				ReportSelector.IsMissing = GetReportMetadata() == null;

			}
			
			if(!ErrorStatus.HasMessage() && GetTargetType() == PowerBiAssetTargetType.Dashboard && !string.IsNullOrEmpty(GetDashboardName()))
			{
				// Dashboards are matched by name only; no metadata is stored for them.
				var listReportsResponse = await util.LoadDashboardsAsync(DataConnector, workspaceName);

				if(listReportsResponse.Item2 != null)
				{
					ErrorStatus.ShowException(listReportsResponse.Item2, null, string.Empty);
				}
				else
				{
					if(listReportsResponse.Item1 is List<string> dashboardCollection)
					{
						DashboardSelector.IsMissing = !dashboardCollection.Any(r => r.AreStringsEqualCaseInsensitive(GetDashboardName()));
					}
				}
			}

			// The banner stays visible only when one of the steps above recorded a message.
			WpfUtil.SetVisibility(ErrorStatus.HasMessage(), ErrorStatus);
			WpfUtil.SetVisibility(false, ConnectPrompt);
		}

		/// <summary>
		/// Reloads the list of Power Bi workspaces.
		/// </summary>
		/// <returns></returns>
		public async Task<Tuple<IEnumerable, Exception>> LoadWorkspaceNamesAsync()
		{
			// Runs on the shared loader so that BeginLoading can cancel a workspace load still in
			// flight.
			return await loader.LoadWorkspacesAsync(DataConnector);
		}

		public void BeginLoading()
		{
			loader?.CancelWorkspaces();
		}

		public void EndLoading()
		{
			loader?.CancelReports();
		}

		/// <summary>
		/// Reloads the list of Power Bi dashboards.
		/// </summary>
		/// <returns></returns>
		public async Task<Tuple<IEnumerable, Exception>> LoadDashboardNamesAsync()
		{
			// Uses the same workspace scoping as the report callback in the constructor.
			var workspaceName = IsWorkspaceEnabled() ? GetWorkspaceName() : string.Empty;
			return await loader.LoadDashboardsAsync(DataConnector, workspaceName);
		}

		public void ResetDashboardLoading()
		{
			loader?.CancelDashboards();
		}
	}
}
