using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// What a journal search is narrowed to: every record (AnyTarget), the records of one space, of
    /// one task of a space, or of one API endpoint of a space (its URL path and the method prefixes
    /// the journal may store before it).
    /// </summary>
    [Serializable]
    public abstract class FilterTarget
    {
        public static class Tags
        {
            public const int AnyTarget = 0;
            public const int Space = 1;
            public const int Task = 2;
            public const int APIEndpoint = 3;
        }

        private FilterTarget() { }

        public abstract int Tag { get; }

        public bool IsAnyTarget => Tag == Tags.AnyTarget;
        public bool IsSpace => Tag == Tags.Space;
        public bool IsTask => Tag == Tags.Task;
        public bool IsAPIEndpoint => Tag == Tags.APIEndpoint;

        public static FilterTarget AnyTarget { get; } = new _AnyTarget();

        public static FilterTarget NewSpace(string spaceName) => new Space(spaceName);

        public static FilterTarget NewTask(string spaceName, Guid taskId) => new Task(spaceName, taskId);

        public static FilterTarget NewAPIEndpoint(string spaceName, string endpointUrl, string[] endpointUrlPrefixes) =>
            new APIEndpoint(spaceName, endpointUrl, endpointUrlPrefixes);

        internal sealed class _AnyTarget : FilterTarget
        {
            public override int Tag => Tags.AnyTarget;
        }

        public sealed class Space : FilterTarget
        {
            internal readonly string _spaceName;

            internal Space(string spaceName) { _spaceName = spaceName; }

            public override int Tag => Tags.Space;
        }

        public sealed class Task : FilterTarget
        {
            internal readonly string _spaceName;
            internal readonly Guid _taskId;

            internal Task(string spaceName, Guid taskId)
            {
                _spaceName = spaceName;
                _taskId = taskId;
            }

            public override int Tag => Tags.Task;
        }

        public sealed class APIEndpoint : FilterTarget
        {
            internal readonly string _spaceName;
            internal readonly string _endpointUrl;
            internal readonly string[] _endpointUrlPrefixes;

            internal APIEndpoint(string spaceName, string endpointUrl, string[] endpointUrlPrefixes)
            {
                _spaceName = spaceName;
                _endpointUrl = endpointUrl;
                _endpointUrlPrefixes = endpointUrlPrefixes;
            }

            public override int Tag => Tags.APIEndpoint;
        }
    }

    /// <summary>
    /// A time range of journal records: from (Value1) till (Value2), both inclusive.
    /// </summary>
    [Serializable]
    public sealed class DateRangeFilter
    {
        public DateRangeFilter(DateTime value1, DateTime value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public DateTime Value1 { get; }
        public DateTime Value2 { get; }
    }

    /// <summary>
    /// Who started the journaled action: the scheduler, an API call (ConsoleAccount), a web or a
    /// desktop user (of one account, or of any when the account is None), or an administrator.
    /// </summary>
    [Serializable]
    public abstract class InitiatorFilter
    {
        public static class Tags
        {
            public const int WebUser = 0;
            public const int DesktopUser = 1;
            public const int SchedulerAccount = 2;
            public const int ConsoleAccount = 3;
            public const int Administrator = 4;
        }

        private InitiatorFilter() { }

        public abstract int Tag { get; }

        public bool IsWebUser => Tag == Tags.WebUser;
        public bool IsDesktopUser => Tag == Tags.DesktopUser;
        public bool IsSchedulerAccount => Tag == Tags.SchedulerAccount;
        public bool IsConsoleAccount => Tag == Tags.ConsoleAccount;
        public bool IsAdministrator => Tag == Tags.Administrator;

        public static InitiatorFilter NewWebUser(FSharpOption<string> account) => new WebUser(account);
        public static InitiatorFilter NewDesktopUser(FSharpOption<string> account) => new DesktopUser(account);
        public static InitiatorFilter SchedulerAccount { get; } = new Fieldless(Tags.SchedulerAccount);
        public static InitiatorFilter ConsoleAccount { get; } = new Fieldless(Tags.ConsoleAccount);
        public static InitiatorFilter Administrator { get; } = new Fieldless(Tags.Administrator);

        internal sealed class Fieldless : InitiatorFilter
        {
            private readonly int tag;

            internal Fieldless(int tag) { this.tag = tag; }

            public override int Tag => tag;
        }

        public sealed class WebUser : InitiatorFilter
        {
            internal readonly FSharpOption<string> _account;

            internal WebUser(FSharpOption<string> account) { _account = account; }

            public override int Tag => Tags.WebUser;
        }

        public sealed class DesktopUser : InitiatorFilter
        {
            internal readonly FSharpOption<string> _account;

            internal DesktopUser(FSharpOption<string> account) { _account = account; }

            public override int Tag => Tags.DesktopUser;
        }
    }

    /// <summary>
    /// The outcome of a finished workflow that a journal search asks for.
    /// </summary>
    [Serializable]
    public sealed class ComputationResultFilter
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Failure = 1;
            public const int Canceled = 2;
        }

        private ComputationResultFilter(int tag) { Tag = tag; }

        public int Tag { get; }

        public bool IsSuccess => Tag == Tags.Success;
        public bool IsFailure => Tag == Tags.Failure;
        public bool IsCanceled => Tag == Tags.Canceled;

        public static ComputationResultFilter Success { get; } = new(Tags.Success);
        public static ComputationResultFilter Failure { get; } = new(Tags.Failure);
        public static ComputationResultFilter Canceled { get; } = new(Tags.Canceled);
    }

    /// <summary>
    /// A search of finished workflows in the journal: the target, the time ranges, the project paths,
    /// the initiators, the outcome (None: any) and whether only runs with warnings count. Each empty
    /// array leaves its field unfiltered.
    /// </summary>
    [Serializable]
    public sealed class FinishedWorkflowsFilter
    {
        internal readonly FilterTarget target;
        internal readonly DateRangeFilter[] dates;
        internal readonly string[] projectPaths;
        internal readonly InitiatorFilter[] initiators;
        internal readonly FSharpOption<ComputationResultFilter> result;
        internal readonly bool hasWarnings;

        public FinishedWorkflowsFilter(FilterTarget target, DateRangeFilter[] dates, string[] projectPaths, InitiatorFilter[] initiators,
            FSharpOption<ComputationResultFilter> result, bool hasWarnings)
        {
            this.target = target;
            this.dates = dates;
            this.projectPaths = projectPaths;
            this.initiators = initiators;
            this.result = result;
            this.hasWarnings = hasWarnings;
        }
    }

    /// <summary>
    /// A search of user actions in the journal: the target, the time ranges, the event names and the
    /// initiators. Each empty array leaves its field unfiltered.
    /// </summary>
    [Serializable]
    public sealed class UserActionsFilter
    {
        internal readonly FilterTarget target;
        internal readonly DateRangeFilter[] dates;
        internal readonly string[] eventNames;
        internal readonly InitiatorFilter[] initiators;

        public UserActionsFilter(FilterTarget target, DateRangeFilter[] dates, string[] eventNames, InitiatorFilter[] initiators)
        {
            this.target = target;
            this.dates = dates;
            this.eventNames = eventNames;
            this.initiators = initiators;
        }
    }
}
