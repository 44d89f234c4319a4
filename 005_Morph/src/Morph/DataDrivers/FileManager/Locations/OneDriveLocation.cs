using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>
    /// OneDrive file location
    /// </summary>
    [MatchesLocationType(LocationType.OneDrive)]
    public class OneDriveLocation : LocationWithDataConnector<OneDriveDataConnector>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveLocation"/> class.
        /// </summary>
        public OneDriveLocation(FileManagerEngine engine) : base(engine) { }

        public override bool HasPartitions => false;

        /// <summary>
        /// Creates the adapter.
        /// </summary>
        /// <returns>Task&lt;IFileManagerAdapter&gt;.</returns>
        public override async Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask)
        {
            var fileTaskWithConnector = fileTask;
            // failIfNotFound is true, so a missing or wrong-typed connector throws here instead of
            // handing a null connector to the adapter.
            var connector = await GetConnector(failIfNotFound: true, fileTask.Cancellation.Token);
            // The adapter receives this location itself together with the session pool shared
            // through the engine.
            return new OneDriveAdapter(fileTaskWithConnector, connector, Engine.FileSessionPool, this);
        }
    }
}
