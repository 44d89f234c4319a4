/*
 * Classifies database errors from journal event writes as rejections of the event itself. It also
 * provides static helpers that tally batch writes: merging two write results, bounding a reported
 * row count by the rows offered, and turning a failed record into a discard entry. The shown
 * helpers use only their arguments.
 */
using System;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Linq;
using AuthorizationStateMachines;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Moves journal events from a source repository into a target repository.
    /// </summary>
    [Serializable]
    public class JournalEventsMover
    {
        internal IJournallerEventsRepository targetRepository;
        internal IJournallerEventsRepository sourceRepository;
        internal Func<bool> shouldContinue;
        internal int readPageSize;
        internal int insertBatchSize;

        internal static long verificationRecordId;
        internal static TargetWrite nothingWritten;
        internal static int reservedCounter;

        public static int MaxReportedDiscards => 1000;

        /// <summary>
        /// Whether the database rejected the event itself rather than failing for another reason.
        /// </summary>
        public static bool IsEventRejection(JournalDbCommandError error)
        {
            // Captured once so the per-error lambda below can call the F# classifier for each ODBC
            // error entry.
            FSharpFunc<OdbcError, bool> isRejectedOdbcError = ErrorClassifier.OdbcErrorClassifier.IsRejection;

            switch (error.Tag)
            {
                // A constraint violation always counts as a rejection, without inspecting any
                // exception.
                case JournalDbCommandError.Tags.ConstraintViolation:
                    return true;

                case JournalDbCommandError.Tags.CommandExecutionError:
                    // Only command execution errors carry a source exception to classify. ODBC
                    // failures count if any one of their error entries is a rejection, SQLite
                    // failures are judged by result code, and any other exception type is not a
                    // rejection.
                    Exception exception = ((JournalDbCommandError.CommandExecutionError)error).Item.SourceException;
                    if (exception is OdbcException odbcException)
                    {
                        return odbcException.Errors.Cast<OdbcError>().Any(odbcError => isRejectedOdbcError.Invoke(odbcError));
                    }
                    if (exception is SQLiteException sqliteException)
                    {
                        return ErrorClassifier.IsRejectionResultCode((int)sqliteException.ResultCode);
                    }
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds both counts and appends b's discards after a's, so a's discards stay first in the
        /// merged result.
        /// </summary>
        internal static TargetWrite combine(TargetWrite a, TargetWrite b)
        {
            return new TargetWrite(
                a.insertedCount + b.insertedCount,
                a.alreadyInTargetCount + b.alreadyInTargetCount,
                ArrayModule.Append(a.discardedEvents, b.discardedEvents));
        }

        /// <summary>
        /// Negative row counts become 0 and the result never exceeds the rows offered: offered 50
        /// with affected -1 gives 0, with 60 gives 50, with 30 gives 30.
        /// </summary>
        internal static int clampAffectedRows(int offeredRows, int affectedRows)
        {
            int affected = affectedRows > 0 ? affectedRows : 0;
            return offeredRows < affected ? offeredRows : affected;
        }

        /// <summary>
        /// An absent payload is stored as empty text. The discard reason is the message of the
        /// exception captured in the error.
        /// </summary>
        internal static JournalEventDiscard describeDiscard(JournalEventFullRecord record, JournalDbCommandError error)
        {
            FSharpOption<string> payload = record.Payload;
            string payloadText = payload == null ? "" : payload.Value;

            return new JournalEventDiscard(
                record.Event.RecordId,
                record.Event.OccurredAt,
                record.Event.EventType,
                payloadText,
                error.GetExceptionDispatchInfo().SourceException.Message);
        }
    }
}
