/*
 * Names the feature categories under which usage statistics are counted.
 */
namespace Morph.Server.BusinessLogic.Services.UsageTracker {
	/// <summary>
	/// Features tracked for usage statistics.
	/// </summary>
	public enum TrackedFeature{
		/// <summary>
		/// Values follow declaration order from zero, so inserting or reordering members renumbers
		/// the later ones.
		/// </summary>
		Tasks, WebFiles, Pages, WebAutomation, ApiServer, Catalog,
		AccessControl, ApiEndpoint, ApiServerEndpointsConfiguration, Apps_CustomApiServer, Boards, CustomApiServer,
		DataCatalog, DataMetrics, Datasets, Datasources, Diagrams, Exports, File, FileManager, Files, FilesOperations,
		Notebooks, Observers, RemoteConnections, WebTaskGateway
	}
}
