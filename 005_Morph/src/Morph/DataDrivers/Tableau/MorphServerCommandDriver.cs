/*
 * Runs a task on a remote server through an API client that is built once from the connector's
 * server address. RunTriggerTaskAsync checks the trigger context and then, inside a cancellable
 * wrapper, opens a session, either with a password or anonymously. It refuses to start a task that
 * is already running, starts it with the given parameters and, for synchronous runs, polls every
 * second until it stops, throwing if it failed. If the token was cancelled, a stop request is sent
 * before the session is disposed. For async runs, every error caught in the wrapper is swallowed.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Tableau
{
    /// <summary>
    /// A driver that runs Morph.Server tasks asynchronously.
    /// </summary>
    public class MorphServerCommandDriver
    {
        /// <summary>
        /// Supplies the server URL, space and password; the space and password are read again each
        /// time a session is opened.
        /// </summary>
        private MorphServerDataConnector Connector;

        /// <summary>
        /// Created once in the constructor and shared by every run started through this driver.
        /// </summary>
        private IMorphServerApiClient Client;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connector">Morph.Sever connector.</param>
        public MorphServerCommandDriver(MorphServerDataConnector connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(StringConstants.QueryIsNullError);
            }

            // The client receives the URI produced from ServerUrl, not the raw setting.
            var serverUri = NetworkUtil.CreateUriFromHost(connector.ServerUrl);
            Connector = connector;
            Client = new MorphServerApiClient(serverUri.ToString());
        }

        /// <summary>
        /// Opens a session in the connector's space, or an anonymous session when no password is set.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<ApiSession> OpenSessionAsync(CancellationToken token)
        {
            // A null or empty password gives an anonymous session for the space without contacting
            // the server.
            if (!string.IsNullOrEmpty(this.Connector.Password))
            {
                return await this.Client.OpenSessionAsync(this.Connector.Space, this.Connector.Password, token);
            }
            else
            {
                return ApiSession.Anonymous(this.Connector.Space);
            }
        }

        /// <summary>
        /// The argument checks run at once when called; the session work runs only inside the
        /// wrapper returned below.
        /// </summary>
        public Task RunTriggerTaskAsync(MorphServerCommandTriggerTask triggerContext, CancellationToken token)
        {
            if (triggerContext == null)
            {
                throw new ArgumentNullException("No trigger task provided.");
            }

            if (triggerContext.Task == null)
            {
                throw new ArgumentNullException("No task provided.");
            }

            if (triggerContext.TaskParameters == null)
            {
                throw new ArgumentNullException("No parameters provided.");
            }

            // Both flags take the same value, so async runs swallow every error caught below,
            // while synchronous runs rethrow it to the caller.
            var continueOnError = triggerContext.IsAsyncRun;
            var isAsyncRun = triggerContext.IsAsyncRun;

            // Add cancellation and run the task.
            return TaskUtil.AddCancellationAndRun(async () =>
            {
                try
                {
                    using (var session = await this.OpenSessionAsync(token))
                    {
                        try
                        {
                            // The status is checked before starting, so a second trigger for a
                            // running task fails instead of starting it twice.
                            var status = await this.Client.GetTaskStatusAsync(session, triggerContext.Task.Id, token);
                            if (status.IsRunning)
                            {
                                throw new Exception($"The task '{status.TaskName}' is already running.");
                            }

                            var inputParameters = triggerContext.TaskParameters?.Select(p => (TaskParameterBase)p);

                            await this.Client.StartTaskAsync(session, triggerContext.Task.Id, token, inputParameters);

                            if (!isAsyncRun)
                            {
                                // The delay takes no token; only the status request receives it,
                                // so cancellation is seen there.
                                while (true)
                                {
                                    await Task.Delay(TimeSpan.FromSeconds(1));
                                    status = await this.Client.GetTaskStatusAsync(session, triggerContext.Task.Id, token);
                                    if (!status.IsRunning)
                                    {
                                        break;
                                    }
                                }

                                // Only TaskFailed counts as an error; any other state that is not
                                // running is treated as success.
                                if (status.TaskState == TaskState.TaskFailed)
                                {
                                    throw new Exception($"The task '{status.TaskName}' encountered an error during execution.");
                                }
                            }
                        }
                        finally
                        {
                            // Runs on every exit, including exceptions. The stop request gets its
                            // own five-second token because the caller's token is already
                            // cancelled.
                            if (token.IsCancellationRequested)
                            {
                                using (var stopCts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                                {
                                    await this.Client.StopTaskAsync(session, triggerContext.Task.Id, stopCts.Token);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Errors, including the "already running" one, are swallowed when
                    // continueOnError is true.
                    if (!continueOnError)
                    {
                        throw;
                    }
                }
            }, token);
        }
    }
}
