using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Catalog
{
	/// <summary>
	/// A catalog item that shows a Power BI report or dashboard through a connector.
	/// </summary>
	public class CatalogPowerBiAssetResult : CatalogEntityResult
	{
		public enum AssetTargetType
		{
			Report,
			Dashboard
		}

		public string ConnectorName { get; set; }
		public AssetTargetType TargetType { get; set; }
		public string ReportId { get; set; }
		public string ReportName { get; set; }
		public string DashboardId { get; set; }
		public string DashboardName { get; set; }
		public bool UseWorkspace { get; set; }
		public string WorkspaceId { get; set; }
		public string WorkspaceName { get; set; }
		public List<PowerBiFilter> Filters { get; set; } = new List<PowerBiFilter>();
	}

	public class PowerBiFilter
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public bool MultipleValues { get; set; }
		/// <summary>
		/// Used when MultipleValues is set, to split or join the values.
		/// </summary>
		public string Separator { get; set; }
	}

	/// <summary>
	/// A catalog item that shows a Tableau view through a connector.
	/// </summary>
	public class CatalogTableauAssetResult : CatalogEntityResult
	{
		public string ConnectorName { get; set; }
		public string ProjectId { get; set; }
		public string ProjectName { get; set; }
		public string WorkbookId { get; set; }
		public string WorkbookName { get; set; }
		public string ViewId { get; set; }
		public string ViewName { get; set; }
		public TableauFilter[] Filters { get; set; } = System.Array.Empty<TableauFilter>();
	}
}
