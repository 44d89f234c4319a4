/*
 * Agent lifecycle states; with no explicit values, NeverStarted is 0 and is also the default.
 */
namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

public enum AgentStatusType
{
    NeverStarted,
    ProcessStarting,
    Initializing,
    Running,
    Failed,
    Stopping,
    Stopped
}
