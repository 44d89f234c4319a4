using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database.SqlDialects;
using Morph.Server.FSLogic.DbAccess.JournallerDb;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server;

// The actions journal on the server's own SQLite file: records go in through the repository and come back by id.
public class ActionsJournalRepositoryTests
{
    static JournalEventFullRecord Record(long id, string spaceName) => new(
        spaceName == null ? null : FSharpOption<string>.Some(spaceName),
        new EventMetadataSection(id, "TaskStarted", "Tasks", 1, new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc)),
        new SerializedInitiatorContextSection("User", "Web", "alice", FSharpOption<string>.Some("10.0.0.7"), "Password", null),
        new SerializedEventSourceSection("RegularTask", "42"),
        FSharpOption<ProjectDetailsSection>.Some(new ProjectDetailsSection("/projects/sales.morph", null)),
        null, null);

    static JournallerRepository CreateJournal(out string file)
    {
        file = Path.Combine(Path.GetTempPath(), "journal-" + Guid.NewGuid().ToString("N") + ".db");
        // The table as the journal schema describes it.
        var columns = JournalEventFullRecordMapper.GetEventsTableColumns(new SQLiteDialect()).Select(c => $"[{c.Item1}] {c.Item2}");
        using (var connection = new SQLiteConnection($"Data Source={file}"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"CREATE TABLE [{JournallerRepository.EventsTableName}] ({string.Join(", ", columns)})";
            command.ExecuteNonQuery();
        }
        return JournallerRepository.Create(new JournalDbSettings(file), JournalDbConfiguration.Internal);
    }

    [Fact]
    public async Task An_event_written_to_the_journal_reads_back_by_its_id()
    {
        var journal = CreateJournal(out var file);
        try
        {
            var written = await journal.AddEventsAsync(CancellationToken.None, new[] { Record(7, "Default"), Record(8, null) });
            Assert.True(written.IsSuccess, (written as UnitResult<JournalDbCommandError>.Failure)?.Item.Item.SourceException.ToString());

            var read = (await journal.GetEventByIdAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance, 7)).Value;
            Assert.Equal("Default", read.SpaceName.Value);
            Assert.Equal("TaskStarted", read.EventMetadata.EventName);
            // The journal keeps whole seconds.
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), read.EventMetadata.Timestamp);
            Assert.Equal("10.0.0.7", read.InitiatorContext.InitiatorIPAddr.Value);
            Assert.Null(read.InitiatorContext.UserRole);
            Assert.Equal("42", read.SerializedEventSource.SourceDetail);
            Assert.Equal("/projects/sales.morph", read.ProjectDetails.Value.ProjectPath);
            Assert.Null(read.RunSessionFinishedEventPayload);
            Assert.Null((await journal.GetEventByIdAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance, 8)).Value.SpaceName);

            Assert.True((await journal.DeleteEventByIdAsync(CancellationToken.None, 7)).IsSuccess);
            Assert.Null(await journal.GetEventByIdAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance, 7));
        }
        finally
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    [Fact]
    public async Task The_journal_schema_creates_the_events_table_once_on_a_new_database()
    {
        var file = Path.Combine(Path.GetTempPath(), "journal-" + Guid.NewGuid().ToString("N") + ".db");
        var settings = new JournalDbSettings(file);
        var connection = ConnectionHelpers.createConnectorAndDialect(settings, JournalDbConfiguration.Internal);
        try
        {
            var reader = new Morph.DataDrivers.Database.DataReaders.SqlDataReader(connection.Item1, connection.Item2);
            JournallerDbSchema.V1.CreateTablesIfNotExist(CancellationToken.None, settings, reader);
            JournallerDbSchema.V1.CreateTablesIfNotExist(CancellationToken.None, settings, reader);

            var journal = new JournallerRepository(connection.Item1, connection.Item2);
            Assert.True((await journal.AddEventsAsync(CancellationToken.None, new[] { Record(5, "Default") })).IsSuccess);
            Assert.Equal("Default", (await journal.GetEventByIdAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance, 5)).Value.SpaceName.Value);
        }
        finally
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    [Fact]
    public async Task A_batch_longer_than_one_command_takes_is_written_whole_and_a_duplicate_id_fails_the_write()
    {
        var journal = CreateJournal(out var file);
        try
        {
            // SQLite takes 999 parameters a command: 28 columns give 35 records, so 80 records need three commands.
            var records = Enumerable.Range(1, 80).Select(i => Record(i, "Default")).ToArray();
            Assert.True((await journal.AddEventsAsync(CancellationToken.None, records)).IsSuccess);
            Assert.NotNull(await journal.GetEventByIdAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance, 80));

            var again = await journal.AddEventsAsync(CancellationToken.None, new[] { Record(80, "Default") });
            var failure = Assert.IsType<UnitResult<JournalDbCommandError>.Failure>(again);
            Assert.Equal(JournalDbCommandError.Tags.CommandExecutionError, failure.Item.Tag);
        }
        finally
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    static JournalEventFullRecord Run(long id, DateTime time, string result, int warnings, SerializedInitiatorContextSection initiator) => new(
        FSharpOption<string>.Some("Default"),
        new EventMetadataSection(id, "computation.finished", "computation.events", 1, time),
        initiator,
        new SerializedEventSourceSection("RegularTask", "42"),
        null,
        FSharpOption<RunSessionFinishedEventPayloadSection>.Some(new RunSessionFinishedEventPayloadSection("Task", null, result, null, null, 0, warnings, 10, null, time)),
        null);

    // The journal read side: a search by time range, outcome (a failure counts a time-out too), initiator and warnings
    // becomes SQL with its values as parameters, read a page at a time.
    [Fact]
    public async Task Finished_runs_are_found_by_time_outcome_initiator_and_warnings()
    {
        var journal = CreateJournal(out var file);
        try
        {
            var alice = new SerializedInitiatorContextSection("User", "Web", "alice", null, "WindowsIdentity", null);
            var scheduler = new SerializedInitiatorContextSection("System", "Scheduler", "42", null, "System", null);
            Assert.True((await journal.AddEventsAsync(CancellationToken.None, new[]
            {
                Run(1, new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc), "Failure", 0, alice),
                Run(2, new DateTime(2026, 3, 5, 0, 0, 0, DateTimeKind.Utc), "TimedOut", 2, scheduler),
                Run(3, new DateTime(2026, 3, 6, 0, 0, 0, DateTimeKind.Utc), "Success", 1, alice),
                Run(4, new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc), "Failure", 0, alice),
            })).IsSuccess);
            var paging = new JournalPaging(JournalSortOrder.Descending, 10, null);
            FinishedWorkflowsFilter Filter(DateRangeFilter[] dates, InitiatorFilter[] initiators, ComputationResultFilter result, bool warnings) =>
                new(FilterTarget.NewSpace("Default"), dates, Array.Empty<string>(), initiators, result == null ? null : FSharpOption<ComputationResultFilter>.Some(result), warnings);

            var march = new[] { new DateRangeFilter(new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 3, 31, 0, 0, 0, DateTimeKind.Utc)) };
            var failedInMarch = await journal.GetEventsAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance,
                JournalFiltersMappers.mapFinishedWorkflowsFilter(Filter(march, Array.Empty<InitiatorFilter>(), ComputationResultFilter.Failure, false)), paging);
            var aliceWithWarnings = await journal.GetEventsAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance,
                JournalFiltersMappers.mapFinishedWorkflowsFilter(Filter(Array.Empty<DateRangeFilter>(), new[] { InitiatorFilter.NewWebUser(FSharpOption<string>.Some("alice")) }, null, true)), paging);
            var bySchedulerOrAlice = await journal.GetEventsAsync(CancellationToken.None, JournalEventFullRecordMapper.Instance,
                JournalFiltersMappers.mapFinishedWorkflowsFilter(Filter(Array.Empty<DateRangeFilter>(), new[] { InitiatorFilter.SchedulerAccount, InitiatorFilter.NewWebUser(null) }, null, false)),
                new JournalPaging(JournalSortOrder.Ascending, 2, FSharpOption<JournalContinuationToken>.Some(JournalContinuationToken.NewGT(1))));

            Assert.Equal(new long[] { 2 }, failedInMarch.Select(r => r.EventMetadata.Id));
            Assert.Equal(new long[] { 3 }, aliceWithWarnings.Select(r => r.EventMetadata.Id));
            Assert.Equal(new long[] { 2, 3 }, bySchedulerOrAlice.Select(r => r.EventMetadata.Id));
        }
        finally
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }
}
