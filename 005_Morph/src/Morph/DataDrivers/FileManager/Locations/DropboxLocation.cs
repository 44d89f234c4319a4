/*
 * Presents Dropbox as a file manager location with no partitions.
 */
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;

namespace Morph.DataDrivers.FileManager.Locations
{
    [MatchesLocationType(LocationType.Dropbox, null)]
    public class DropboxLocation : LocationWithDataConnector<DropboxDataConnector>
    {
        public DropboxLocation(FileManagerEngine engine) : base(engine) { }

        public override bool HasPartitions => false;

        /// <summary>
        /// The connector is fetched with the file task's own cancellation token, so cancelling the
        /// task also cancels the lookup; the adapter shares the engine's FileSessionPool.
        /// </summary>
        public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            var connector = await GetConnector(true, fileTask.Cancellation.Token).ConfigureAwait(false);
            return new DropboxAdapter(fileTask, connector, Engine.FileSessionPool, this);
        }
    }
}
