/*
 * Represents a SharePoint location whose partitions are document libraries. It lists them through
 * a SharePointCommandDriver built from the connector and the engine's session pool. The
 * connector's configured default library becomes the default partition. File tasks run through a
 * SharePointAdapter that shares the same pool.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Localization;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.SharePoint;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Adapters;

namespace Morph.DataDrivers.FileManager.Locations {

	[MatchesLocationType(LocationType.SharePoint)]
	public class SharePointLocation : LocationWithDataConnector<SharePointDataConnector> {

		public SharePointLocation(FileManagerEngine engine) : base(engine) { }

		public override bool HasPartitions {
			get {
				return true;
			}
		}

		public override string PartitionDisplayName { 
			get {
				// Passing the type lets the localizer resolve the label in this class's context.
				return Localizer.Localize<SharePointLocation>("Document libraries");
			}
		}

		/// <summary>
		/// Each library name returned by the driver becomes one partition.
		/// </summary>
		public override async Task<Partition[]> GetPartitions(CancellationToken token) {
			var connector = await GetConnector(true, token);
			var driver = new SharePointCommandDriver(connector, Engine.FileSessionPool);
			var documentLibraries = await driver.ListDocumentLibrariesAsync(token);
			return documentLibraries.Select(CreatePartition).ToArray();
		}

		public override Partition DefaultPartition {
			get {
				// This reads the cached connector synchronously, so there is no await here. A
				// blank default yields Partition.None.
				if (string.IsNullOrWhiteSpace(CachedConnector.DefaultPartition)) {
					return Partition.None;
				}
				return CreatePartition(CachedConnector.DefaultPartition);
			}
		}

		public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask) {
			IFileSessionPool pool = Engine.FileSessionPool;
			SharePointDataConnector connector = await GetConnector(true, fileTask.Cancellation.Token);
			return new SharePointAdapter(fileTask, this, pool, connector);
		}

		private Partition CreatePartition(string id) {
			// Every partition shares the same display label, and only the id tells them apart.
			return new Partition(id, PartitionDisplayName);
		}
	}
}
