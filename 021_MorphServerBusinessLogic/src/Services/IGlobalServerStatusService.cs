namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Where the server is in its start and shutdown, with a text describing the current step.
    /// </summary>
    public interface IGlobalServerStatusService
    {
        GlobalServerStatus GlobalServerStatus { get; }

        /// <summary>
        /// True once the server has reached Started, even after it began to stop.
        /// </summary>
        bool WasFullyInitialized { get; }

        string Description { get; }

        void BeginShutdown();

        /// <summary>
        /// Moves to the given step; an earlier or the same step is ignored.
        /// </summary>
        void SetStep(GlobalServerStatus state);

        void SetDescription(string text);

        bool IsReady();

        bool IsStopping();

        bool IsInitializing();
    }
}
