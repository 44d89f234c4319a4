/*
 * Lists the events a run session provider can raise, each as a nested sealed subclass of one
 * abstract base. One carries a new count of run sessions. One carries a failed partial stream
 * upload, with its output data token and a reason. One carries an error with its text. Each event
 * holds only read-only data set in its constructor.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession
{
    public abstract class RunSessionProviderEvent
    {
        protected RunSessionProviderEvent() { }

        public sealed class RunSessionsCountChanged : RunSessionProviderEvent
        {
            public int RunSessionsCount { get; }

            public RunSessionsCountChanged(int runSessionsCount) => RunSessionsCount = runSessionsCount;

        }

        public sealed class PartialStreamUploadFailed : RunSessionProviderEvent
        {
            public string OutputDataToken { get; }
            public string Reason { get; }

            public PartialStreamUploadFailed(string outputDataToken, string reason)
            {
                OutputDataToken = outputDataToken;
                Reason = reason;
            }
        }

        public sealed class ErrorOccured : RunSessionProviderEvent
        {
            public string ErrorText { get; }

            public ErrorOccured(string errorText) => ErrorText = errorText;
        }
    }
}
