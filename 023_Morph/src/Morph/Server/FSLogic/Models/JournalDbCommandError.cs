using System;
using System.Runtime.ExceptionServices;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Why a journal database command failed (an F# union; the Tag numbers are the ones the journal
    /// workflow switches on: 0 connection, 1 command creation, 2 command execution, 3 canceled,
    /// 4 other). Each case carries the captured exception.
    /// </summary>
    [Serializable]
    public abstract class JournalDbCommandError
    {
        public static class Tags
        {
            public const int ConnectionError = 0;
            public const int CommandCreationError = 1;
            public const int CommandExecutionError = 2;
            public const int CommandCanceled = 3;
            public const int OtherError = 4;
        }

        internal readonly ExceptionDispatchInfo item;

        private JournalDbCommandError(ExceptionDispatchInfo item)
        {
            this.item = item;
        }

        public ExceptionDispatchInfo Item => item;

        public abstract int Tag { get; }

        public ExceptionDispatchInfo GetExceptionDispatchInfo() => item;

        public sealed class ConnectionError : JournalDbCommandError
        {
            internal ConnectionError(ExceptionDispatchInfo item) : base(item) { }
            public override int Tag => Tags.ConnectionError;
        }

        public sealed class CommandCreationError : JournalDbCommandError
        {
            internal CommandCreationError(ExceptionDispatchInfo item) : base(item) { }
            public override int Tag => Tags.CommandCreationError;
        }

        public sealed class CommandExecutionError : JournalDbCommandError
        {
            internal CommandExecutionError(ExceptionDispatchInfo item) : base(item) { }
            public override int Tag => Tags.CommandExecutionError;
        }

        public sealed class CommandCanceled : JournalDbCommandError
        {
            internal CommandCanceled(ExceptionDispatchInfo item) : base(item) { }
            public override int Tag => Tags.CommandCanceled;
        }

        public sealed class OtherError : JournalDbCommandError
        {
            internal OtherError(ExceptionDispatchInfo item) : base(item) { }
            public override int Tag => Tags.OtherError;
        }

        public static JournalDbCommandError NewConnectionError(ExceptionDispatchInfo item) => new ConnectionError(item);
        public static JournalDbCommandError NewCommandCreationError(ExceptionDispatchInfo item) => new CommandCreationError(item);
        public static JournalDbCommandError NewCommandExecutionError(ExceptionDispatchInfo item) => new CommandExecutionError(item);
        public static JournalDbCommandError NewCommandCanceled(ExceptionDispatchInfo item) => new CommandCanceled(item);
        public static JournalDbCommandError NewOtherError(ExceptionDispatchInfo item) => new OtherError(item);

        /// <summary>
        /// A canceled operation is reported as CommandCanceled whatever step it stopped; any other
        /// exception gets the case the caller names.
        /// </summary>
        private static JournalDbCommandError orCancellation(Exception ex, Func<ExceptionDispatchInfo, JournalDbCommandError> create)
        {
            var info = ExceptionDispatchInfo.Capture(ex);
            return ex is OperationCanceledException ? new CommandCanceled(info) : create(info);
        }

        public static JournalDbCommandError CreateCommandExecutionOrCancellationError(Exception ex) =>
            orCancellation(ex, i => new CommandExecutionError(i));

        public static JournalDbCommandError CreateCommandCreationOrCancellationError(Exception ex) =>
            orCancellation(ex, i => new CommandCreationError(i));

        public static JournalDbCommandError CreateOtherOrCancellationError(Exception ex) =>
            orCancellation(ex, i => new OtherError(i));
    }
}
