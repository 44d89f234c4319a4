using System.Threading.Tasks;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.FSLogic.Interfaces.Triggers
{
    public interface ITriggersRuntimeService
    {
        /// <summary>
        /// Lists the data connectors usable by triggers of the given notification source type.
        /// </summary>
        Task<DataConnectorBase[]> GetApplicableConnectors(NotificationSourceType triggerType);
        Task Initialize(IServerSpace space);

        /// <summary>
        /// Starts the trigger executors of the space (the composed task feature starts it before the coordinator).
        /// </summary>
        Task StartAsync();

        Task ShutdownAsync();
    }
}
