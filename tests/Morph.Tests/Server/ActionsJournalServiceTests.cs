using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The write loop of the actions journal (its JournalWorkflow steps): a batch whose command the journal database cannot
// make is discarded with an error in the log, and the journal goes on storing the next batch on its internal database.
public class ActionsJournalServiceTests
{
    public class Calls : DispatchProxy
    {
        public Func<string, object?> Answer = _ => null;
        public ConcurrentQueue<string> Made = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Made.Enqueue(method!.Name);
            return Answer(method.Name);
        }
    }

    sealed class FirstBatchRefused : IJournallerEventsRepository
    {
        public readonly ConcurrentQueue<long> Stored = new();
        private int batches;

        public Task<UnitResult<JournalDbCommandError>> AddEventsAsync(CancellationToken cancellationToken, JournalEventFullRecord[] laterEvents)
        {
            if (Interlocked.Increment(ref batches) == 1)
            {
                return Task.FromResult(UnitResult<JournalDbCommandError>.NewFailure(
                    JournalDbCommandError.NewCommandCreationError(ExceptionDispatchInfo.Capture(new InvalidOperationException("no command")))));
            }
            foreach (var record in laterEvents)
            {
                Stored.Enqueue(record.EventMetadata.Id);
            }
            return Task.FromResult(UnitResult<JournalDbCommandError>.Success);
        }

        public Task<UnitResult<JournalDbCommandError>> DeleteEventByIdAsync(CancellationToken cancellationToken, long eventId) => throw new NotSupportedException();
        public Task<FSharpOption<T>> GetEventByIdAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, long eventId) => throw new NotSupportedException();
        public Task<T[]> GetEventsAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, IJournallerEventsFilter filter, JournalPaging paging) => throw new NotSupportedException();
    }

    static T Make<T>(Func<string, object?> answer, out Calls calls)
    {
        var proxy = DispatchProxy.Create<T, Calls>();
        calls = (Calls)(object)proxy!;
        calls.Answer = answer;
        return proxy;
    }

    static JournalEventFullRecord Record(long id) => new(null, new EventMetadataSection(id, "space.created", "events", 1, DateTime.UtcNow),
        new SerializedInitiatorContextSection("System", "SystemModule", "Journal", null, "System", null), new SerializedEventSourceSection("System", ""), null, null, null);

    [Fact]
    public async Task A_batch_the_database_cannot_take_is_discarded_and_the_next_is_stored()
    {
        var repository = new FirstBatchRefused();
        var databases = Make<IJournalConfigurationService>(name => name == nameof(IJournalConfigurationService.InitializeJournalDbAsync)
            ? Task.FromResult(JournalDbInitializationResult.NewSuccess(repository, null)) : null, out _);
        var settings = Make<IActionJournalSettingsResolver>(_ => new ActionJournalConfiguration(), out _);
        var pipe = Make<IEventBusPipe<ActionsJournalService>>(_ => null, out var log);
        var journal = new ActionsJournalService(databases, settings, new NoLicenseServerFeaturesService(), new EventIdSequenceGenerator(), pipe);

        await journal.InitializeAsync(CancellationToken.None);
        await journal.EnqueueEventRecordAsync(Record(1));
        for (var i = 0; i < 1000 && !log.Made.Contains(nameof(IEventBusPipe.LogError)); i++)
        {
            await Task.Delay(20);
        }
        await journal.EnqueueEventRecordAsync(Record(2));
        for (var i = 0; i < 1000 && repository.Stored.IsEmpty; i++)
        {
            await Task.Delay(20);
        }

        Assert.Contains(nameof(IEventBusPipe.LogError), log.Made);
        Assert.Equal(new long[] { 2 }, repository.Stored);
        Assert.Empty(journal.JournalStatus.InternalJournalErrors);
        Assert.False(journal.JournalStatus.CanRetry);
    }
}
