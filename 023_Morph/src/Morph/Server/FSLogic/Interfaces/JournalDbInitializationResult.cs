using System;
using System.Runtime.ExceptionServices;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// How the journal's databases started (an F# union): the internal journal failed, the external journal failed
    /// (the internal one works), or both as configured (the external one, if any).
    /// </summary>
    [Serializable]
    public abstract class JournalDbInitializationResult
    {
        public static class Tags
        {
            public const int InternalJournalError = 0;
            public const int ExternalJournalError = 1;
            public const int Success = 2;
        }

        private JournalDbInitializationResult()
        {
        }

        public abstract int Tag { get; }

        public static JournalDbInitializationResult NewInternalJournalError(ExceptionDispatchInfo internalJournalError) =>
            new InternalJournalError(internalJournalError);

        public static JournalDbInitializationResult NewExternalJournalError(IJournallerEventsRepository internalJournal, ExceptionDispatchInfo externalJournalError) =>
            new ExternalJournalError(internalJournal, externalJournalError);

        public static JournalDbInitializationResult NewSuccess(IJournallerEventsRepository internalJournal, FSharpOption<IJournallerEventsRepository> externalJournal) =>
            new Success(internalJournal, externalJournal);

        public bool IsInternalJournalError => this.Tag == Tags.InternalJournalError;
        public bool IsExternalJournalError => this.Tag == Tags.ExternalJournalError;
        public bool IsSuccess => this.Tag == Tags.Success;

        [Serializable]
        public sealed class InternalJournalError : JournalDbInitializationResult
        {
            internal readonly ExceptionDispatchInfo internalJournalError;
            internal InternalJournalError(ExceptionDispatchInfo internalJournalError) { this.internalJournalError = internalJournalError; }
            public override int Tag => Tags.InternalJournalError;
        }

        [Serializable]
        public sealed class ExternalJournalError : JournalDbInitializationResult
        {
            internal readonly IJournallerEventsRepository internalJournal;
            internal readonly ExceptionDispatchInfo externalJournalError;
            internal ExternalJournalError(IJournallerEventsRepository internalJournal, ExceptionDispatchInfo externalJournalError) { this.internalJournal = internalJournal; this.externalJournalError = externalJournalError; }
            public override int Tag => Tags.ExternalJournalError;
        }

        [Serializable]
        public sealed class Success : JournalDbInitializationResult
        {
            internal readonly IJournallerEventsRepository internalJournal;
            internal readonly FSharpOption<IJournallerEventsRepository> externalJournal;
            internal Success(IJournallerEventsRepository internalJournal, FSharpOption<IJournallerEventsRepository> externalJournal) { this.internalJournal = internalJournal; this.externalJournal = externalJournal; }
            public override int Tag => Tags.Success;
        }
    }
}
