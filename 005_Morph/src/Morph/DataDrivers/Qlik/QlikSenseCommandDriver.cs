using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Qlik.RestApi;
using Morph.DataDrivers.Qlik.RestApi.Dto;

namespace Morph.DataDrivers.Qlik
{
    /// <summary>
    /// The Qlik Sense command driver: lists the QMC tasks of a Qlik Sense server and triggers one, waiting for the
    /// end of its run, through the server's repository API (QlikApiClient), signed in at the hub with the connector's
    /// account or the Windows credentials of the process.
    /// </summary>
    public sealed class QlikSenseCommandDriver
    {
        private readonly QlikServerDataConnector connector;

        private QlikSenseCommandDriver(QlikServerDataConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>The wait between two looks at a started run's result.</summary>
        public TimeSpan TaskPollingInterval { get; set; } = TimeSpan.FromSeconds(2);

        public static QlikSenseCommandDriver Create(QlikServerDataConnector connector)
        {
            if (connector == null) throw new ArgumentNullException(nameof(connector));
            return new QlikSenseCommandDriver(connector);
        }

        /// <summary>The server's tasks, each with the stream of its app.</summary>
        public async Task<List<QlikTask>> GetAllTasksAsync(CancellationToken cancellationToken)
        {
            using var client = await ConnectAsync(cancellationToken);
            var tasks = await client.GetTasksAsync(cancellationToken);
            return tasks.Select(t => new QlikTask(t.Id, t.Name, t.App?.Stream?.Name)).ToList();
        }

        /// <summary>
        /// Starts the command's task and waits until its run has ended; a run that does not finish with success
        /// fails the command with the status the server gave it.
        /// </summary>
        public async Task RunTaskSynchronouslyAsync(QlikSenseCommandRunTask command, Project project, CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            using var client = await ConnectAsync(cancellationToken);
            var session = await client.StartTaskSynchronouslyAsync(command.Task.Id, cancellationToken);
            while (true)
            {
                var result = await client.GetTaskExecutionResultOrNullAsync(session, cancellationToken);
                switch (result?.Status)
                {
                    case ExecutionResultStatusEnum.FinishedSuccess:
                        return;
                    case ExecutionResultStatusEnum.Aborted:
                    case ExecutionResultStatusEnum.FinishedFail:
                    case ExecutionResultStatusEnum.Skipped:
                    case ExecutionResultStatusEnum.Error:
                    case ExecutionResultStatusEnum.Reset:
                        throw new Exception($"The Qlik Sense task \"{command.Task.Name}\" has not finished successfully: {result.Status}.");
                }
                await Task.Delay(TaskPollingInterval, cancellationToken);
            }
        }

        private Task<IQlikApiClient> ConnectAsync(CancellationToken cancellationToken)
        {
            var endpoint = new UriBuilder(connector.UseHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, connector.Host, connector.Port).Uri;
            var credentials = connector.UseWindowsAuthentication ? QlikNTLMCredentials.DefaultCredentials() : new QlikNTLMCredentials(connector.Account, connector.Password);
            return QlikAuthorizationBroker.AuthorizeAsync(new QlikSenseConnectionOptions(endpoint, TimeSpan.FromSeconds(100), null), credentials, cancellationToken);
        }
    }
}
