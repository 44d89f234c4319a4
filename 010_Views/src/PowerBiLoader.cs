using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;

/// <summary>
/// Provides metadata retrieval operations for Power BI items.
/// Each method returns a <c>Tuple&lt;IEnumerable, Exception&gt;</c>:
/// Item1 holds the loaded items on success, and stays null on cancellation so callers can
/// distinguish "user cancelled" from a real failure without inspecting exception types.
/// Item2 is null on success.
/// </summary>
internal sealed class PowerBiLoader
{
	/// <summary>
	/// Cancellation tokens for each independent async operation.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource_GetWorkspaces = null;
	/// <summary>
	/// Each kind of load has its own source, so loading reports, for example, never cancels a
	/// pending dataset load.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource_GetDashboards = null;
	/// <summary>
	/// Used by the reports load, whose cancel method is CancelReports.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource_GetReportsAssets = null;
	private CancellationTokenSource cancellationTokenSource_GetDatasets = null;
	/// <summary>
	/// Used by LoadSemanticTablesAsync on both of its table paths.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource_GetTables = null;
	private CancellationTokenSource cancellationTokenSource_GetDataflows = null;
	private CancellationTokenSource cancellationTokenSource_GetReportColumns = null;
	/// <summary>
	/// Used by the report pages load, whose cancel method is CancelReportPages.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource_GetPages = null;

	/// <summary>
	/// Function that returns the dashboards queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadDashboardsAsync(PowerBiDataConnector client, string workspaceName)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			// A null client returns (null, null) without touching the pending load. Callers see
			// this the same way as a cancellation, not an error.
			if (client == null)
			{
				return result;
			}

			// Cancelling before the authorization check means any new call, even one that then
			// fails, stops the previous load of the same kind. The superseded call ends with
			// (null, null), the same as a user cancel.
			CancelDashboards();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			// A fresh source per call, so cancelling the previous load never affects this one. The
			// field always points at the latest request.
			this.cancellationTokenSource_GetDashboards = new CancellationTokenSource();
			var driver = new PowerBiAssetDriver(client);
			// The driver yields pairs; only Item2 is kept and sorted with the default string
			// comparer. The list handed back holds strings, not dashboard objects.
			var dashboardsList = (await driver.GetDashboardsAsync(GetWorkspaceId(workspaceName), this.cancellationTokenSource_GetDashboards.Token)).Select(x => x.Item2).OrderBy(x => x).ToList();

			// An empty result is thrown rather than returned, so it reaches the catch below. The
			// message becomes ErrorMsg_GetDashboards followed by ErrorMsg_NoDashboardsFound.
			if (CollectionUtil.IsListNullOrEmpty(dashboardsList))
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoDashboardsFound);
			}

			result = new Tuple<IEnumerable, Exception>(dashboardsList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			// The original exception is wrapped by message only; its type and stack trace are not
			// kept in Item2.
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetDashboards + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the dashboards.
	/// </summary>
	public void CancelDashboards()
	{
		this.cancellationTokenSource_GetDashboards?.Cancel();
	}

	/// <summary>
	/// Function that returns the workspaces queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadWorkspacesAsync(PowerBiDataConnector client)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			// Stops any earlier workspace load before checking authorization, so a failed call
			// still cancels the one before it.
			CancelWorkspaces();
			
			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetWorkspaces = new CancellationTokenSource();
			var driver = new PowerBiUIHelper(client);
			// Only names are returned, sorted. Two workspaces with the same name both appear.
			var workspacesList = (await driver.GetWorkspacesListAsync(this.cancellationTokenSource_GetWorkspaces.Token)).Select(x => x.Name).OrderBy(x => x).ToList();

			if (CollectionUtil.IsListNullOrEmpty(workspacesList))
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoWorkspacesFound);
			}

			result = new Tuple<IEnumerable, Exception>(workspacesList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetWorkspaces + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the workspaces.
	/// </summary>
	public void CancelWorkspaces()
	{
		this.cancellationTokenSource_GetWorkspaces?.Cancel();
	}

	/// <summary>
	/// Function that returns the datasets queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadDatasetsAsync(PowerBiDataConnector client, string workspaceName, string assetType)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelDatasets();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetDatasets = new CancellationTokenSource();
			var driver = new PowerBiUIHelper(client);
			var datasetsList = (await driver.GetDatasetsListAsync(GetWorkspaceId(workspaceName), this.cancellationTokenSource_GetDatasets.Token)).Select(x => x.Name).OrderBy(x => x).ToList();

			if (CollectionUtil.IsListNullOrEmpty(datasetsList))
			{
				// assetType is lower-cased into the middle of the message, so the same text serves
				// each asset kind that is listed as a dataset.
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoDatasetInWorkspacesFound1 + assetType.ToLower() + Morph.CSContracts.CS.Resources.ErrorMsg_NoDatasetInWorkspacesFound2);
			}

			result = new Tuple<IEnumerable, Exception>(datasetsList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetDatasets1 + assetType.ToLower() + Morph.CSContracts.CS.Resources.ErrorMsg_GetDatasets2 + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the datasets.
	/// </summary>
	public void CancelDatasets()
	{
		this.cancellationTokenSource_GetDatasets?.Cancel();
	}

	/// <summary>
	/// Function that returns the dataset table names queried with Power BI API.
	/// </summary>
	/// <returns>sorted list of table names</returns>
	private static async Task<List<string>> GetDatasetTablesListAsync(PowerBiUIHelper driver, WorkspaceId workspaceId, string dataset, CancellationTokenSource cancellationTokenSource)
	{
		// With no source given, the request runs with CancellationToken.None and cannot be
		// cancelled.
		var datasetTables = (await driver.GetDatasetTablesListAsync(workspaceId, dataset, cancellationTokenSource?.Token ?? CancellationToken.None)).Select(x => x.Name).OrderBy(x => x).ToList();

		return datasetTables;
	}

	/// <summary>
	/// Function that returns the visible semantic model table names queried with Power BI REST API.
	/// </summary>
	/// <returns>sorted list of table names</returns>
	private async Task<List<string>> GetTablesListAsync(PowerBiUIHelper driver, WorkspaceId workspaceId, string dataset, CancellationTokenSource cancellationTokenSource)
	{
		// Hidden tables are dropped before sorting, so a model whose tables are all hidden ends up
		// as "no tables found" in the caller.
		var tables = (await driver.GeSemanticModelTablesListByNameAsync(workspaceId, dataset, cancellationTokenSource?.Token ?? CancellationToken.None)).Where(x => x.IsHidden == false).Select(x => x.Name).OrderBy(x => x).ToList();

		return tables;
	}

	/// <summary>
	/// Function that returns the tables queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadSemanticTablesAsync(PowerBiDataConnector client, string workspaceName, string dataset, bool useDatasetTables)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelSemanticTables();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			// Both table paths share this one source, so CancelSemanticTables stops whichever path
			// is running.
			this.cancellationTokenSource_GetTables = new CancellationTokenSource();
			var driver = new PowerBiUIHelper(client);
			var workspaceId = GetWorkspaceId(workspaceName);

			List<string> tables;

			// useDatasetTables picks the dataset tables call; otherwise the semantic-model call is
			// used, which leaves out hidden tables.
			if (useDatasetTables)
			{
				tables = await GetDatasetTablesListAsync(driver, workspaceId, dataset, this.cancellationTokenSource_GetTables);
			}
			else
			{
				tables = await GetTablesListAsync(driver, workspaceId, dataset, this.cancellationTokenSource_GetTables);
			}

			if (CollectionUtil.IsListNullOrEmpty(tables))
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoTablesInSemanticModelFound);
			}

			result = new Tuple<IEnumerable, Exception>(tables, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetSemanticModelTables + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the tables.
	/// </summary>
	public void CancelSemanticTables()
	{
		this.cancellationTokenSource_GetTables?.Cancel();
	}

	/// <summary>
	/// Function that returns the dataflows queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadDataflowsAsync(PowerBiDataConnector client, string workspaceName)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelDataflows();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetDataflows = new CancellationTokenSource();
			var driver = new PowerBiUIHelper(client);
			var dataflowsList = (await driver.GetDataflowsListAsync(GetWorkspaceId(workspaceName), this.cancellationTokenSource_GetDataflows.Token)).Select(x => x.Name).OrderBy(x => x).ToList();

			if (CollectionUtil.IsListNullOrEmpty(dataflowsList))
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoDataflowsInWorkspace);
			}

			result = new Tuple<IEnumerable, Exception>(dataflowsList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetDataflows + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the dataflows.
	/// </summary>
	public void CancelDataflows()
	{
		this.cancellationTokenSource_GetDataflows?.Cancel();
	}

	/// <summary>
	/// Function that returns the reports queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadReportsAsync(PowerBiDataConnector client, string workspaceName)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelReports();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetReportsAssets = new CancellationTokenSource();
			var driver = new PowerBiAssetDriver(client);
			// Unlike the other loads, this one hands back the report objects themselves, ordered
			// by Name, not just their names.
			var reportsList = (await driver.GetReportsAsync(GetWorkspaceId(workspaceName), this.cancellationTokenSource_GetReportsAssets.Token)).OrderBy(x => x.Name).ToList();

			if (CollectionUtil.IsListNullOrEmpty(reportsList))
			{
				throw new Exception(ResourceStrings.ResolveString(548650641));
			}

			result = new Tuple<IEnumerable, Exception>(reportsList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(ResourceStrings.ResolveString(548650671) + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the reports.
	/// </summary>
	public void CancelReports()
	{
		this.cancellationTokenSource_GetReportsAssets?.Cancel();
	}

	/// <summary>
	/// Function that returns the report columns queried with Power BI API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadReportColumnsAsync(PowerBiDataConnector client, string workspaceName, string report, bool errorOnEmpty)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelReportColumns();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetReportColumns = new CancellationTokenSource();
			var driver = new PowerBiAssetDriver(client);
			// Columns stay objects ordered by QualifiedName, so columns with the same short name
			// in different tables sort by their qualified form.
			var reportsColumnsList = (await driver.GetReportColumns(GetWorkspaceId(workspaceName), report, this.cancellationTokenSource_GetReportColumns.Token)).OrderBy(x => x.QualifiedName).ToList();

			// With errorOnEmpty false, an empty column list is a success: Item1 is an empty list,
			// not null. Callers must tell this apart from a cancellation, where Item1 is null.
			if (CollectionUtil.IsListNullOrEmpty(reportsColumnsList) && errorOnEmpty)
			{
				throw new Exception(ResourceStrings.ResolveString(548650873));
			}

			result = new Tuple<IEnumerable, Exception>(reportsColumnsList, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetReports + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the report columns.
	/// </summary>
	public void CancelReportColumns()
	{
		this.cancellationTokenSource_GetReportColumns?.Cancel();
	}

	/// <summary>
	/// Returns the "My workspace" identifier for an empty name, otherwise the named workspace.
	/// </summary>
	private static WorkspaceId GetWorkspaceId(string workspaceName)
	{
		// Both null and "" map to "My workspace"; any other string, even whitespace, is taken as a
		// workspace name.
		if (!string.IsNullOrEmpty(workspaceName))
		{
			return new WorkspaceId.NamedWorkspace(workspaceName);
		}
		return WorkspaceId.My;
	}

	/// <summary>
	/// Function that returns the report pages queried with Power BI REST API.
	/// </summary>
	/// <param name="client">PowerBI Assets API client, it must be authenticated already.</param>
	/// <returns>list of loaded items or an exception in Item2</returns>
	public async Task<Tuple<IEnumerable, Exception>> LoadReportPagesAsync(PowerBiDataConnector client, string workspaceName, string report)
	{
		var result = new Tuple<IEnumerable, Exception>(null, null);

		try
		{
			if (client == null)
			{
				return result;
			}

			CancelReportPages();

			if (!client.WasAuthorized)
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NotAuthorized);
			}

			this.cancellationTokenSource_GetPages = new CancellationTokenSource();
			// Pages sort by their Order value first; DisplayName only breaks ties, so the list
			// follows the report's own page order, not the alphabet.
			var reportPages = (await new PowerBiUIHelper(client).GetReportPagesListAsync(GetWorkspaceId(workspaceName), report, this.cancellationTokenSource_GetPages.Token)).OrderBy(x => x.Order).ThenBy(x => x.DisplayName).ToList();

			if (CollectionUtil.IsListNullOrEmpty(reportPages))
			{
				throw new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_NoReportPages);
			}

			result = new Tuple<IEnumerable, Exception>(reportPages, null);
		}
		catch (OperationCanceledException)
		{ }
		catch (Exception ex)
		{
			result = new Tuple<IEnumerable, Exception>(null, new Exception(Morph.CSContracts.CS.Resources.ErrorMsg_GetReportPages + ex.Message));
		}
		return result;
	}

	/// <summary>
	/// Cancel an ongoing request to load the report pages.
	/// </summary>
	public void CancelReportPages()
	{
		this.cancellationTokenSource_GetPages?.Cancel();
	}
}
