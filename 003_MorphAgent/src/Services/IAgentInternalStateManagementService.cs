/*
 * Agent lifecycle commands: ready, run, immediate shutdown with a reason, and completion followed
 * by shutdown.
 */
namespace Morph.Agent.Services
{
    interface IAgentInternalStateManagementService
    {
        void ReadyToInitialization();

        void Run();

        void ShutdownNow(string reason);

        void CompletedAndShutdown();
    }
}
