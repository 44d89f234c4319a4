// The agent's trigger host as 003 Startup registers it (023 TriggersIoCConfiguration with the executors and the 021
// trigger drivers): commands enqueued to the hosting service build the executors, whose status messages go to the
// host's response sender. The sender, the data store and the connector cache stand for the server's side.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using Xunit;
using TriggersIoC = Morph.Server.FSLogic.EventBusHandlers.TriggersIoCConfiguration;

namespace Morph.Tests.Server;

// The executors poll on the thread pool while the test waits on their messages: run alone, so that a full parallel
// run does not starve the pool past the 20-second waits.
[CollectionDefinition("Trigger executors", DisableParallelization = true)]
public sealed class TriggerExecutorsCollection;

[Collection("Trigger executors")]
public sealed class TriggerExecutorTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-triggers").FullName;
    private readonly BlockingCollection<HostedExecutorMessage> _messages = new();
    private readonly ServiceProvider _services;
    private readonly ITriggerExecutorsHostingService _host;
    private readonly SQLiteDataConnector _connector;

    public TriggerExecutorTests()
    {
        _connector = new SQLiteDataConnector { FileName = Path.Combine(_folder, "orders.db"), Name = "orders" };
        var services = new ServiceCollection().AddLogging();
        TriggersIoC.AddTriggersAgentIoCConfiguration(services, s =>
        {
            s.AddSingleton<IHostedExecutorResponseSender>(new Sender(_messages));
            s.AddSingleton<ITriggersDataStoreClient, DataStore>();
            s.AddSingleton<ICachedConnectorRetriever>(new Connectors(_connector));
            TriggersIoC.AddTriggerExecutors(s);
            Morph.Server.BusinessLogic.Services.Triggers.TriggersIoCConfiguration.AddTriggerDrivers(s);
        });
        _services = services.BuildServiceProvider();
        _host = _services.GetRequiredService<ITriggerExecutorsHostingService>();
        _host.StartAsync(CancellationToken.None).Wait();
    }

    public void Dispose()
    {
        _host.StopAsync().Wait();
        _services.Dispose();
        Directory.Delete(_folder, true);
    }

    private static TriggerExecutorInstanceKey Key() => new("space", CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())));

    private void Send(TriggerHostCommand command) =>
        _host.EnqueueCommand(new TriggerHostCommandData(TriggerCommandId.NewTriggerCommandId(Guid.NewGuid()), command));

    private HostedExecutorMessage.Executed NextExecuted()
    {
        while (_messages.TryTake(out var message, TimeSpan.FromSeconds(20)))
        {
            if (message is HostedExecutorMessage.Executed executed) return executed;
            Assert.False(message.IsFailure, (message as HostedExecutorMessage.Failure)?.failureMessage);
        }

        throw new TimeoutException("no execution reported");
    }

    [Fact]
    public void A_file_listener_fires_when_a_file_appears_in_its_folder()
    {
        var noFilter = new FilterOptionalUInt64Value(FSharpOption<ulong>.None, false);
        var config = new FileSystemListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(0.2),
            new FileSystemListenerFilter(new FilterOptionalStringValue(FSharpOption<string>.None, false), new FilterStringArrayValue(new[] { "csv" }, true), noFilter, noFilter),
            DocumentVersion.GenerateNew(), FileEventsNotifySource.FileAppears, _folder);
        var executionId = TriggerExecutionId.FromString("run-1");
        Send(TriggerHostCommand.NewListenerCommand(Key(), ListenerHostCommand.NewRegisterListener(config, null, executionId)));
        Assert.True(_messages.TryTake(out var ready, TimeSpan.FromSeconds(20)) && ready.IsReady);

        File.WriteAllText(Path.Combine(_folder, "skipped.txt"), "x");
        File.WriteAllText(Path.Combine(_folder, "orders.csv"), "id\n1");

        var executed = NextExecuted();
        Assert.Equal(executionId, executed.executionId);
        var changes = Assert.IsType<TriggerExecutionResult.ChangesDetected>(executed.executionResult).notificationMessageRaw.Value;
        Assert.Equal(new[] { Path.Combine(_folder, "orders.csv") }, changes);
    }

    private TriggerExecutorInstanceKey RegisterOrdersPoller(DbRowsAddedTriggerCondition condition)
    {
        SQLiteDataConnector.CreateDatabaseFile(_connector.FileName);
        _connector.ExecuteNonQuery("create table orders (id integer, item text)");
        _connector.ExecuteNonQuery("insert into orders values (1, 'pen')");
        var config = new DbRowsAddedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewMinutes(1), ConnectorName.FromString("orders"), new DbRowsAddedPollerFilter(), "orders",
            condition, DocumentVersion.GenerateNew());
        var key = Key();
        Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.NewRegisterPoller(config)));
        return key;
    }

    // A run asked for while the last one still ends (its Ready is reported before it lets go) is skipped without a
    // message, and the server's next tick asks again: so does this, until the run reports Executing.
    private TriggerExecutionResult Poll(TriggerExecutorInstanceKey key, string run)
    {
        var id = TriggerExecutionId.FromString(run);
        var started = false;
        for (var asked = 0; asked < 10;)
        {
            if (!started) { Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.NewExecutePolling(null, id))); asked++; }
            while (_messages.TryTake(out var message, TimeSpan.FromSeconds(started ? 20 : 2)))
            {
                if (message is HostedExecutorMessage.Executed executed && Equals(executed.executionId, id)) return executed.executionResult;
                Assert.False(message.IsFailure, (message as HostedExecutorMessage.Failure)?.failureMessage);
                started |= message is HostedExecutorMessage.Executing executing && Equals(executing.executionId, id);
            }

            if (started) break;
        }

        throw new TimeoutException("no execution reported");
    }

    [Fact]
    public void A_database_poller_fires_when_rows_are_added_to_its_table()
    {
        var key = RegisterOrdersPoller(DbRowsAddedTriggerCondition.NewFieldValueIncreases(new DbRowsAddedTriggerField("id", DbColumnType.Number)));

        Assert.True(Poll(key, "first").IsNoChangesDetected);
        Assert.True(Poll(key, "unchanged").IsNoChangesDetected);
        _connector.ExecuteNonQuery("insert into orders values (2, 'ink')");
        Assert.True(Poll(key, "added").IsChangesDetected);
        Assert.True(Poll(key, "after").IsNoChangesDetected);
    }

    [Fact]
    public void A_database_poller_whose_field_changed_type_fails_its_run()
    {
        var key = RegisterOrdersPoller(DbRowsAddedTriggerCondition.NewFieldValueIncreases(new DbRowsAddedTriggerField("id", DbColumnType.Date)));

        var failed = Assert.IsType<TriggerExecutionResult.ExecutionFailed>(Poll(key, "first"));
        Assert.Contains("Column type has changed", failed.ex.Message);
    }

    // A web address of this machine answering the body (and status code) given, read at each request, and a web response
    // poller of it registered with the condition.
    private TriggerExecutorInstanceKey RegisterWebPoller(Func<string> body, WebResponseTriggerCondition condition, out System.Net.HttpListener listener, Func<int> status = null)
    {
        var (served, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        listener = served;
        _ = Task.Run(async () =>
        {
            while (served.IsListening)
            {
                var context = await served.GetContextAsync();
                context.Response.StatusCode = status?.Invoke() ?? 200;
                var bytes = System.Text.Encoding.UTF8.GetBytes(body());
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        var config = new WebResponseChangedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewMinutes(1), FSharpOption<ConnectorName>.None, UrlMode.FullUrl, WebRequestMethod.Get,
            baseUrl + "/page", FSharpOption<string>.None, new WebResponseChangedPollerFilter(condition), DocumentVersion.GenerateNew());
        var key = Key();
        Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.NewRegisterPoller(config)));
        return key;
    }

    [Fact]
    public void A_web_response_poller_fires_when_the_body_of_its_address_changes()
    {
        var body = "first";
        var key = RegisterWebPoller(() => body, WebResponseTriggerCondition.BodyChanged, out var listener);
        using var _ = listener;

        Assert.True(Poll(key, "first").IsNoChangesDetected);
        Assert.True(Poll(key, "same").IsNoChangesDetected);
        body = "second";
        Assert.True(Poll(key, "changed").IsChangesDetected);
    }

    // A JSON path poller waiting for a value to appear (ChangeType.ToSome) fires when its path, not found before, is found.
    [Fact]
    public void A_json_path_poller_fires_when_its_value_appears()
    {
        var body = "{\"state\":{}}";
        var key = RegisterWebPoller(() => body, WebResponseTriggerCondition.NewJsonPathChanged("$.state.done", ChangeType.ToSome, MissingBehavior.Ignore), out var listener);
        using var _ = listener;

        Assert.True(Poll(key, "missing").IsNoChangesDetected);
        body = "{\"state\":{\"done\":true}}";
        Assert.True(Poll(key, "appeared").IsChangesDetected);
    }

    // A status code poller fires on a change into a group its map has no action for: such a group reads as firing.
    [Fact]
    public void A_status_code_poller_fires_on_a_change_into_a_group_without_an_action()
    {
        var status = 404;
        var map = Microsoft.FSharp.Collections.MapModule.OfSeq(new[] { Tuple.Create(WebResponseHttpCodeGroup.Group400, TriggerAction.NotFire) });
        var key = RegisterWebPoller(() => "", WebResponseTriggerCondition.NewStatusCodeChanged(map), out var listener, () => status);
        using var _ = listener;

        Assert.True(Poll(key, "not found").IsNoChangesDetected);
        status = 200;
        Assert.True(Poll(key, "found").IsChangesDetected);
    }

    [Fact]
    public void A_cancelled_poll_reports_cancelling_then_ready_and_no_execution()
    {
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var config = new WebResponseChangedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
                FSharpOption<string>.None, TaskTimeSpan.NewMinutes(1), FSharpOption<ConnectorName>.None, UrlMode.FullUrl, WebRequestMethod.Get,
                $"http://127.0.0.1:{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}/", FSharpOption<string>.None,
                new WebResponseChangedPollerFilter(WebResponseTriggerCondition.BodyChanged), DocumentVersion.GenerateNew());
            var key = Key();
            Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.NewRegisterPoller(config)));
            Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.NewExecutePolling(null, TriggerExecutionId.FromString("slow"))));
            HostedExecutorMessage Next() => _messages.TryTake(out var m, TimeSpan.FromSeconds(20)) ? m : throw new TimeoutException();
            Assert.True(Next().IsReady);
            Assert.True(Next().IsExecuting);
            Send(TriggerHostCommand.NewPollerCommand(key, PollerHostCommand.CancelPolling));

            Assert.True(Next().IsCancelling);
            Assert.True(Next().IsReady);
        }
        finally
        {
            silent.Stop();
        }
    }

    private sealed class Sender(BlockingCollection<HostedExecutorMessage> messages) : IHostedExecutorResponseSender
    {
        public Task SendMessageAsync(HostedExecutorMessageEnvelope message)
        {
            messages.Add(message.Payload);
            return Task.CompletedTask;
        }
    }

    private sealed class DataStore : ITriggersDataStoreClient
    {
        private readonly ConcurrentDictionary<TriggerExecutorInstanceKey, string> _data = new();

        public Task<Guid> RememberAsync(TriggerExecutorInstanceKey key, TriggerExecutionId executionId, string rawString, CancellationToken ct)
        {
            _data[key] = rawString;
            return Task.FromResult(Guid.NewGuid());
        }

        public Task ForgetAsync(TriggerExecutorInstanceKey key, TriggerExecutionId executionId, CancellationToken ct) => Task.FromResult(_data.TryRemove(key, out _));

        public Task<DataStoreRecallResult> TryRecall(TriggerExecutorInstanceKey key, TriggerExecutionId executionId, Guid etag, CancellationToken ct) =>
            Task.FromResult(_data.TryGetValue(key, out var raw) ? DataStoreRecallResult.NewData(raw, etag) : DataStoreRecallResult.NoData);
    }

    private sealed class Connectors(DataConnectorBase connector) : ICachedConnectorRetriever
    {
        public Task<FSharpOption<DataConnectorBase>> GetConnectorByNameAsync(RepositoryCachingDetails repositoryToken, ConnectorName connectorName) =>
            Task.FromResult(connectorName.AsString() == connector.Name ? FSharpOption<DataConnectorBase>.Some(connector) : FSharpOption<DataConnectorBase>.None);
    }
}
