using Morph.Scheduler;
using Morph.Server.FSLogic.Converters;

namespace Morph.Server.FSLogic.Models
{
    public partial class ServerTasksRepository
    {
        /// <summary>
        /// The tasks of the space are kept in the folder "Tasks" of the space folder, one file per task.
        /// </summary>
        public ServerTasksRepository(string spaceName, SpaceStorageConfiguration storage)
            : base(spaceName, new ServerJobCollection(storage.FileSystem,
                storage.FileSystem.Path.Combine(storage.RootFolder, spaceName, "Tasks"),
                new JobCollection<ServerJob>(), new ServerJobConvertationPipeline()))
        {
        }

        public new ServerJobCollection SpaceTasks => (ServerJobCollection)base.SpaceTasks;
    }
}
