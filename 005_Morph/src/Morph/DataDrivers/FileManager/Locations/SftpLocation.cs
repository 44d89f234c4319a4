/*
 * Represents an SFTP file location with no partitions. Each file task gets an SftpAdapter built
 * from the SSH connector, the engine's shared session pool and this location.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Adapters;

namespace Morph.DataDrivers.FileManager.Locations {
	[MatchesLocationType(LocationType.Sftp)]
	public class SftpLocation : LocationWithDataConnector<SshDataConnector> {

		public SftpLocation(FileManagerEngine engine) : base(engine) { }

		public override bool HasPartitions {
			get {
				return false;
			}
		}


		public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask) {
			// The connector is fetched with the task's token, so cancelling the task also stops
			// this wait.
			var connector = await GetConnector(true, fileTask.Cancellation.Token);
			return new SftpAdapter(fileTask, connector, Engine.FileSessionPool, this);
		}
	}
}
