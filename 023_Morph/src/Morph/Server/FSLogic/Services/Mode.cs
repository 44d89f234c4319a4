using System;
using System.Runtime.ExceptionServices;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Where the actions journal writes (an F# union; the tag numbers are those App.Connectors.JournalWorkflow
    /// switches on): not configured yet, its internal database (normal, or retrying after an error), the
    /// internal database in place of an external one that failed (the external settings kept), the external
    /// database through ODBC (the internal one kept), or a start that failed.
    /// </summary>
    [Serializable]
    public abstract class Mode : IEquatable<Mode>
    {
        public static class Tags
        {
            public const int NotConfigured = 0;
            public const int InternalNormalBackend = 1;
            public const int InternalRetryMode = 2;
            public const int ExternalFallbackBackend = 3;
            public const int ExternalOdbcBackend = 4;
            public const int FatalStartup = 5;
        }

        private Mode() { }

        public abstract int Tag { get; }

        public static Mode NewNotConfigured(ExceptionDispatchInfo ex) => new NotConfigured(ex);
        public static Mode NewInternalNormalBackend(InternalDatabaseBackend internalBackend) => new InternalNormalBackend(internalBackend);
        public static Mode NewInternalRetryMode(InternalDatabaseBackend internalBackend, ExceptionDispatchInfo retryReason) => new InternalRetryMode(internalBackend, retryReason);
        public static Mode NewExternalFallbackBackend(InternalDatabaseBackend internalBackend, JournalDbOdbcSettings settings, ExceptionDispatchInfo fallbackReason) =>
            new ExternalFallbackBackend(internalBackend, settings, fallbackReason);
        public static Mode NewExternalOdbcBackend(InternalDatabaseBackend internalBackend, ExternalOdbcDatabaseBackend externalBackend) => new ExternalOdbcBackend(internalBackend, externalBackend);
        public static Mode NewFatalStartup(ExceptionDispatchInfo ex) => new FatalStartup(ex);

        public bool Equals(Mode other) => other is not null && other.Tag == Tag && App.Connectors.JournalWorkflow.ModeEquals(this, other, null);
        public override bool Equals(object obj) => Equals(obj as Mode);
        public override int GetHashCode() => App.Connectors.JournalWorkflow.GetModeHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer, this, null);

        [Serializable]
        public sealed class NotConfigured : Mode
        {
            internal readonly ExceptionDispatchInfo _ex;
            internal NotConfigured(ExceptionDispatchInfo ex) { _ex = ex; }
            public override int Tag => Tags.NotConfigured;
        }

        [Serializable]
        public sealed class InternalNormalBackend : Mode
        {
            internal readonly InternalDatabaseBackend _internalBackend;
            internal InternalNormalBackend(InternalDatabaseBackend internalBackend) { _internalBackend = internalBackend; }
            public override int Tag => Tags.InternalNormalBackend;
        }

        [Serializable]
        public sealed class InternalRetryMode : Mode
        {
            internal readonly InternalDatabaseBackend _internalBackend;
            internal readonly ExceptionDispatchInfo _retryReason;
            internal InternalRetryMode(InternalDatabaseBackend internalBackend, ExceptionDispatchInfo retryReason) { _internalBackend = internalBackend; _retryReason = retryReason; }
            public override int Tag => Tags.InternalRetryMode;
        }

        [Serializable]
        public sealed class ExternalFallbackBackend : Mode
        {
            internal readonly InternalDatabaseBackend _internalBackend;
            internal readonly JournalDbOdbcSettings _settings;
            internal readonly ExceptionDispatchInfo _fallbackReason;
            internal ExternalFallbackBackend(InternalDatabaseBackend internalBackend, JournalDbOdbcSettings settings, ExceptionDispatchInfo fallbackReason)
            {
                _internalBackend = internalBackend;
                _settings = settings;
                _fallbackReason = fallbackReason;
            }
            public override int Tag => Tags.ExternalFallbackBackend;
        }

        [Serializable]
        public sealed class ExternalOdbcBackend : Mode
        {
            internal readonly InternalDatabaseBackend _internalBackend;
            internal readonly ExternalOdbcDatabaseBackend _externalBackend;
            internal ExternalOdbcBackend(InternalDatabaseBackend internalBackend, ExternalOdbcDatabaseBackend externalBackend) { _internalBackend = internalBackend; _externalBackend = externalBackend; }
            public override int Tag => Tags.ExternalOdbcBackend;
        }

        [Serializable]
        public sealed class FatalStartup : Mode
        {
            internal readonly ExceptionDispatchInfo _ex;
            internal FatalStartup(ExceptionDispatchInfo ex) { _ex = ex; }
            public override int Tag => Tags.FatalStartup;
        }
    }
}
