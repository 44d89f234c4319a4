/*
 * Maps ODBC data sources and SQL dialects to journal database kinds, and holds the small function
 * objects that journal database setup uses as steps: creating tables, migrating, verifying the
 * schema, checking that a stored test record reads back equal and deleting it, and building the
 * initialization result. Each step class captures what it needs in fields (the service as @this, a
 * cancellation token, a data reader or events repository) and does nothing until Invoke is called
 * with unit, so steps can be chained through the UnitResult helpers. Errors travel as
 * ExceptionDispatchInfo inside UnitResult or FSharpResult, and JournalDbCommandError values are
 * converted to that form before chaining. Separate helpers stamp registry values with the server
 * version and test characters for a dot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.CSContracts.DataConnectors.ODBC;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.DbAccess.JournallerDb;
using Morph.Server.FSLogic.DbAccess;

namespace App.Connectors;

internal static partial class JournalHelpers
{
    /// <summary>
    /// Returns None for a null dialect or for any dialect type other than the three listed. The
    /// match compares Type exactly, so a subclass of PostgreSqlDialect, for example, also gives
    /// None.
    /// </summary>
    internal static FSharpOption<JournalExternalDbType> ToJournalDbType(SqlDialectType? sqlDialectType)
    {
        // Null doubles as None in F#'s option representation, so returning null here and in the
        // default case gives callers an empty option rather than an error.
        if (sqlDialectType == null)
        {
            return null;
        }

        switch (sqlDialectType.Type)
        {
            case Type dialectT when dialectT == typeof(PostgreSqlDialect):
                return FSharpOption<JournalExternalDbType>.Some(JournalExternalDbType.PostgreSQL);
            case Type dialectT when dialectT == typeof(SqlDialect):
                return FSharpOption<JournalExternalDbType>.Some(JournalExternalDbType.SqlServer);
            case Type dialectT when dialectT == typeof(SQLiteDialect):
                return FSharpOption<JournalExternalDbType>.Some(JournalExternalDbType.SQLite);
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds the outcome of journal database setup. The internal repository is kept in both cases,
    /// and the external repository result decides which case applies. An error becomes
    /// ExternalJournalError carrying the captured exception, so callers still get the internal
    /// journal. A success becomes Success with the external repository wrapped in Some. The Ply is
    /// created already completed, so nothing is awaited.
    /// </summary>
    internal static Ply<JournalDbInitializationResult> CreateInitializationResult(IJournallerEventsRepository internalEventsRepo, FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo> externalRepoResult)
    {
        if (externalRepoResult.IsError)
        {
            ExceptionDispatchInfo exDispatchInfo = externalRepoResult.ErrorValue;
            return new Ply<JournalDbInitializationResult>(JournalDbInitializationResult.NewExternalJournalError(internalEventsRepo, exDispatchInfo));
        }

        IJournallerEventsRepository repo = externalRepoResult.ResultValue;
        return new Ply<JournalDbInitializationResult>(JournalDbInitializationResult.NewSuccess(internalEventsRepo, FSharpOption<IJournallerEventsRepository>.Some(repo)));
    }

    /// <summary>
    /// Checks an expected test record against the one read back. A missing stored record (None)
    /// throws a plain Exception. A record that differs under F# structural equality raises a
    /// failure whose message lists the differing fields from compareRecords. Only when both checks
    /// pass does it return a completed Ply holding Success.
    /// </summary>
    internal static Ply<UnitResult<ExceptionDispatchInfo>> VerifyTestRecord(JournalEventFullRecord record, FSharpOption<JournalEventFullRecord> storedRecord)
    {
        if (storedRecord == null)
        {
            throw new Exception("Stored test record can't be retrieved");
        }

        // GenericEqualityComparer gives F# structural equality over the record's fields instead of
        // reference equality.
        if (!storedRecord.Value.Equals(record, LanguagePrimitives.GenericEqualityComparer))
        {
            PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit> failFormat = new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>(
                "Test record either stored or retrieved incorrectly. The following fields are different: %s");
            string diff = JournallerTestRecords.compareRecords(false, record, storedRecord.Value);
            // Formats the diff into the message and raises it, failwithf-style, so on a mismatch
            // execution never reaches the return below.
            PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(failFormat).Invoke(diff);
        }

        // Combining zero with SuccessResultFunc yields a Ply whose value is UnitResult Success.
        return TplPrimitives.combine<UnitResult<ExceptionDispatchInfo>>(TplPrimitives.zero, SuccessResultFunc.Instance);
    }

    /// <summary>
    /// Takes a (name, journal type) pair and keeps only the name, lowered with invariant culture.
    /// For example, ("Journal_DSN", Some SQLite) gives "journal_dsn", and the journal type is
    /// ignored. One shared Instance serves every call because the function holds no state.
    /// </summary>
    internal sealed class LowerCaseName : FSharpFunc<Tuple<string, FSharpOption<JournalExternalDbType>>, string>
    {
        internal LowerCaseName()
        {
        }

        public override string Invoke(Tuple<string, FSharpOption<JournalExternalDbType>> tupledArg)
        {
            string name = tupledArg.Item1;
            return name.ToLowerInvariant();
        }

        internal static readonly LowerCaseName Instance = new LowerCaseName();
    }

    /// <summary>
    /// Keeps the data source name and replaces the dialect with ToJournalDbType's option. An
    /// unsupported dialect therefore yields (name, None) instead of failing, and the output is the
    /// tuple shape LowerCaseName accepts.
    /// </summary>
    internal sealed class DialectToJournalTypeMapper : FSharpFunc<Tuple<string, SqlDialectType>, Tuple<string, FSharpOption<JournalExternalDbType>>>
    {
        internal DialectToJournalTypeMapper()
        {
        }

        public override Tuple<string, FSharpOption<JournalExternalDbType>> Invoke(Tuple<string, SqlDialectType> tupledArg)
        {
            string name = tupledArg.Item1;
            SqlDialectType dialectType = tupledArg.Item2;
            return new Tuple<string, FSharpOption<JournalExternalDbType>>(name, ToJournalDbType(dialectType));
        }

        internal static readonly DialectToJournalTypeMapper Instance = new DialectToJournalTypeMapper();
    }

    /// <summary>
    /// Pairs a DSN's name with the dialect that SqlDialectTypesRegistry.ResloveSqlDialectType
    /// resolves for it. Its output tuple is the input shape DialectToJournalTypeMapper expects.
    /// </summary>
    internal sealed class DataSourceToDialect : FSharpFunc<OdbcDataSource, Tuple<string, SqlDialectType>>
    {
        internal DataSourceToDialect()
        {
        }

        public override Tuple<string, SqlDialectType> Invoke(OdbcDataSource dsn)
        {
            return new Tuple<string, SqlDialectType>(dsn.Name, SqlDialectTypesRegistry.ResloveSqlDialectType(dsn));
        }

        internal static readonly DataSourceToDialect Instance = new DataSourceToDialect();
    }

    internal sealed partial class RepositoryResultAwaitState : FSharpFunc<Unit, Ply<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Awaiter for the pending external repository result, kept so that result can be read once
        /// its task completes.
        /// </summary>
        public TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> Awaiter;

        internal RepositoryResultAwaitState(TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    internal sealed partial class InitializationState : FSharpFunc<Unit, Ply<JournalDbInitializationResult>>
    {
        /// <summary>
        /// Together with the awaiter, holds the two inputs CreateInitializationResult takes: the
        /// internal repository and, once the task completes, the external repository result.
        /// </summary>
        public IJournallerEventsRepository internalEventsRepo;
        public TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> Awaiter;

        internal InitializationState(IJournallerEventsRepository internalEventsRepo, TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> awaiter)
        {
            this.internalEventsRepo = internalEventsRepo;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Forwards each call to Inner unchanged. CurriedIntToStringFunc wraps every function it
    /// produces in this class.
    /// </summary>
    internal sealed class PartialIntToStringFunc : FSharpFunc<int, string>
    {
        public FSharpFunc<int, string> Inner;

        internal PartialIntToStringFunc(FSharpFunc<int, string> inner)
        {
            this.Inner = inner;
        }

        public override string Invoke(int value)
        {
            return Inner.Invoke(value);
        }
    }

    /// <summary>
    /// Curried two-int function. The first Invoke calls Factory with the first argument and wraps
    /// what it returns, so f.Invoke(a).Invoke(b) ends as Factory.Invoke(a).Invoke(b).
    /// </summary>
    internal sealed class CurriedIntToStringFunc : FSharpFunc<int, FSharpFunc<int, string>>
    {
        public FSharpFunc<int, FSharpFunc<int, string>> Factory;

        internal CurriedIntToStringFunc(FSharpFunc<int, FSharpFunc<int, string>> factory)
        {
            this.Factory = factory;
        }

        public override FSharpFunc<int, string> Invoke(int value)
        {
            FSharpFunc<int, string> inner = Factory.Invoke(value);
            return new PartialIntToStringFunc(inner);
        }
    }

    internal sealed partial class CreateTablesStep : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Service whose settings are passed to the schema code along with the token and data
        /// reader.
        /// </summary>
        public JournalConfigurationService @this;
        public CancellationToken CancellationToken;
        public DataReaderBase dataReader;

        /// <summary>
        /// Runs the V1 schema's CreateTablesIfNotExist through the captured data reader, using the
        /// service's settings and the cancellation token.
        /// </summary>
        public override Unit Invoke(Unit unitVar)
        {
            JournallerDbSchema.V1.CreateTablesIfNotExist(CancellationToken, this.@this.settings, dataReader);
            // Null is how F# represents unit, the only value this step can return.
            return null;
        }
    }

    internal sealed partial class CreateTablesResultStep : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        public JournalConfigurationService @this;
        public CancellationToken CancellationToken;
        public DataReaderBase dataReader;

        /// <summary>
        /// Nothing touches the database when this step is built. On Invoke, a CreateTablesStep is
        /// handed to UnitResult.wrapExceptionDispatchInfo, and the UnitResult it returns is placed
        /// in an already completed Ply.
        /// </summary>
        public override Ply<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return new Ply<UnitResult<ExceptionDispatchInfo>>(UnitResult.wrapExceptionDispatchInfo(new CreateTablesStep(this.@this, CancellationToken, dataReader)));
        }
    }

    /// <summary>
    /// Continuation for a chain that has no value to return: it yields a completed Ply holding
    /// Success, and VerifyTestRecord ends with it.
    /// </summary>
    internal sealed class SuccessResultFunc : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        internal SuccessResultFunc()
        {
        }

        public override Ply<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return new Ply<UnitResult<ExceptionDispatchInfo>>(UnitResult<ExceptionDispatchInfo>.Success);
        }

        internal static readonly SuccessResultFunc Instance = new SuccessResultFunc();
    }

    internal sealed partial class StoredRecordState : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Holds the expected record beside the awaiter for the record read back. These are the two
        /// arguments VerifyTestRecord compares.
        /// </summary>
        public JournalEventFullRecord record;
        public TaskAwaiter<FSharpOption<JournalEventFullRecord>> Awaiter;

        internal StoredRecordState(JournalEventFullRecord record, TaskAwaiter<FSharpOption<JournalEventFullRecord>> awaiter)
        {
            this.record = record;
            this.Awaiter = awaiter;
        }
    }

    internal sealed partial class VerifyRecordState : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Captures what a stored-record check needs: the token, the repository to read from and
        /// the expected record.
        /// </summary>
        public CancellationToken cancellationToken;
        public IJournallerEventsRepository eventsRepo;
        public JournalEventFullRecord record;

        internal VerifyRecordState(CancellationToken cancellationToken, IJournallerEventsRepository eventsRepo, JournalEventFullRecord record)
        {
            this.cancellationToken = cancellationToken;
            this.eventsRepo = eventsRepo;
            this.record = record;
        }
    }

    /// <summary>
    /// Converts a journal command error to its ExceptionDispatchInfo, so repository failures share
    /// the error type of the other steps. DeleteTestEventStep uses it with mapErrorAsync.
    /// </summary>
    internal sealed class JournalErrorToDispatchInfo : FSharpFunc<JournalDbCommandError, ExceptionDispatchInfo>
    {
        internal JournalErrorToDispatchInfo()
        {
        }

        public override ExceptionDispatchInfo Invoke(JournalDbCommandError error)
        {
            return error.GetExceptionDispatchInfo();
        }

        internal static readonly JournalErrorToDispatchInfo Instance = new JournalErrorToDispatchInfo();
    }

    /// <summary>
    /// Removes the test event by the EventId in its GenericEventCharacteristics. Any
    /// JournalDbCommandError is mapped to an ExceptionDispatchInfo, so the deletion result chains
    /// with the other UnitResult&lt;ExceptionDispatchInfo&gt; steps.
    /// </summary>
    internal sealed class DeleteTestEventStep : FSharpFunc<Unit, Task<UnitResult<ExceptionDispatchInfo>>>
    {
        public CancellationToken cancellationToken;
        public IJournallerEventsRepository eventsRepo;
        public JournalEventFullRecord testEvent;

        internal DeleteTestEventStep(CancellationToken cancellationToken, IJournallerEventsRepository eventsRepo, JournalEventFullRecord testEvent)
        {
            this.cancellationToken = cancellationToken;
            this.eventsRepo = eventsRepo;
            this.testEvent = testEvent;
        }

        public override Task<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return UnitResult.mapErrorAsync<JournalDbCommandError, ExceptionDispatchInfo>(
                JournalErrorToDispatchInfo.Instance,
                eventsRepo.DeleteEventByIdAsync(cancellationToken, testEvent.GenericEventCharacteristics.EventId));
        }
    }

    internal sealed partial class VerifyStoredRecordStep : FSharpFunc<Unit, Task<UnitResult<ExceptionDispatchInfo>>>
    {
        public JournalConfigurationService @this;
        public CancellationToken cancellationToken;
        public IJournallerEventsRepository eventsRepo;
        public JournalEventFullRecord testEvent;

        /// <summary>
        /// Pairs the stored-record check with deletion of the test event through
        /// UnitResult.bindAlwaysAsync. The verifyStoredRecord call, and its task, starts as soon as
        /// Invoke evaluates the arguments, before bindAlwaysAsync receives the delete step.
        /// </summary>
        public override Task<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return UnitResult.bindAlwaysAsync<ExceptionDispatchInfo>(
                new DeleteTestEventStep(cancellationToken, eventsRepo, testEvent),
                this.@this.verifyStoredRecord(cancellationToken, eventsRepo, testEvent));
        }
    }

    /// <summary>
    /// Performs the same conversion as JournalErrorToDispatchInfo, through its own shared instance.
    /// </summary>
    internal sealed class JournalCommandErrorToDispatchInfo : FSharpFunc<JournalDbCommandError, ExceptionDispatchInfo>
    {
        internal JournalCommandErrorToDispatchInfo()
        {
        }

        public override ExceptionDispatchInfo Invoke(JournalDbCommandError error)
        {
            return error.GetExceptionDispatchInfo();
        }

        internal static readonly JournalCommandErrorToDispatchInfo Instance = new JournalCommandErrorToDispatchInfo();
    }

    internal sealed partial class UnitResultAwaiterStep : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Awaiter for a pending UnitResult step, kept so its result can be read when the task
        /// completes.
        /// </summary>
        public TaskAwaiter<UnitResult<ExceptionDispatchInfo>> Awaiter;

        internal UnitResultAwaiterStep(TaskAwaiter<UnitResult<ExceptionDispatchInfo>> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    internal sealed partial class VerifyJournalSchemaStep : FSharpFunc<Unit, Task<UnitResult<ExceptionDispatchInfo>>>
    {
        public JournalConfigurationService @this;
        public CancellationToken cancellationToken;
        public long verificationEventId;
        public IJournallerEventsRepository eventsRepo;

        /// <summary>
        /// Defers the schema check until Invoke. It then passes the token, the id of the
        /// verification event and the repository to veriftyJournalDbSchemaAsync and returns that
        /// task unchanged.
        /// </summary>
        public override Task<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return this.@this.veriftyJournalDbSchemaAsync(cancellationToken, verificationEventId, eventsRepo);
        }
    }

    internal sealed partial class MigrateJournalDbStep : FSharpFunc<Unit, Task<UnitResult<ExceptionDispatchInfo>>>
    {
        public JournalConfigurationService @this;
        public CancellationToken cancellationToken;
        public DataReaderBase dataReader;

        /// <summary>
        /// Defers migration until Invoke, then returns the task from migrateJournalDbAsync for the
        /// captured data reader.
        /// </summary>
        public override Task<UnitResult<ExceptionDispatchInfo>> Invoke(Unit unitVar)
        {
            return this.@this.migrateJournalDbAsync(cancellationToken, dataReader);
        }
    }

    internal sealed partial class RepositoryResultStep : FSharpFunc<Unit, Ply<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Awaiter for a pending repository result of the same type that CreateInitializationResult
        /// consumes.
        /// </summary>
        public TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> Awaiter;

        internal RepositoryResultStep(TaskAwaiter<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    internal sealed partial class VerificationState : FSharpFunc<Unit, Ply<UnitResult<ExceptionDispatchInfo>>>
    {
        /// <summary>
        /// Holds the same inputs as VerifyJournalSchemaStep: the service, token, verification event
        /// id and repository.
        /// </summary>
        public JournalConfigurationService @this;
        public CancellationToken cancellationToken;
        public long verificationEventId;
        public IJournallerEventsRepository eventsRepo;
    }
}

/// <summary>
/// Functions that rewrite RegistryValues and carry AdditionalValues over unchanged.
/// </summary>
internal static class RegistryValuesHelpers
{
    internal sealed class AddTimestampAndVersion : FSharpFunc<RegistryValues, RegistryValues>
    {
        public string serverVersion;

        internal AddTimestampAndVersion(string serverVersion)
        {
            this.serverVersion = serverVersion;
        }

        /// <summary>
        /// Replaces the first value with the current local time in the round-trip "o" format (ISO
        /// 8601 with the local UTC offset) and the second with serverVersion. Whatever those two
        /// fields held before is discarded.
        /// </summary>
        public override RegistryValues Invoke(RegistryValues values)
        {
            DateTime now = DateTime.Now;
            return new RegistryValues(FSharpOption<string>.Some(now.ToString("o")), FSharpOption<string>.Some(serverVersion), values.AdditionalValues);
        }
    }

    internal sealed class SetServerVersion : FSharpFunc<RegistryValues, RegistryValues>
    {
        public string serverVersion;

        internal SetServerVersion(string serverVersion)
        {
            this.serverVersion = serverVersion;
        }

        public override RegistryValues Invoke(RegistryValues values)
        {
            // Sets the version as AddTimestampAndVersion does, but passes null, which is F#'s
            // None, as the timestamp, so any earlier timestamp is cleared.
            return new RegistryValues(null, FSharpOption<string>.Some(serverVersion), values.AdditionalValues);
        }
    }
}

internal static class CharPredicates
{
    internal sealed class IsDotChar : FSharpFunc<char, bool>
    {
        internal IsDotChar()
        {
        }

        /// <summary>
        /// True only for '.'. Any other character, including other punctuation, gives false.
        /// </summary>
        public override bool Invoke(char c)
        {
            return c == '.';
        }

        internal static readonly IsDotChar Instance = new IsDotChar();
    }
}
