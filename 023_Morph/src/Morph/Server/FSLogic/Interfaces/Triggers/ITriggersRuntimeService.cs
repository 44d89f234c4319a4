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
    }
}
