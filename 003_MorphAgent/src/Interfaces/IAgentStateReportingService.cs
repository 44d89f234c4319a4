/*
 * Reports the agent's lifecycle points: ready to initialize, and shutting down.
 */
using System.Threading.Tasks;

namespace Morph.Agent.Interfaces
{
    interface IAgentStateReportingService
    {
        Task ReportReadyToInitialize();

        Task ReportShuttingDown();
    }
}
