using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Whether the token of a task trigger call is valid (an F# union): failed, or valid with the initiator
    /// the task runs for.
    /// </summary>
    [Serializable]
    public abstract class TriggerTokenValidationResult
    {
        public static class Tags
        {
            public const int Failed = 0;
            public const int Success = 1;
        }

        private static readonly TriggerTokenValidationResult _unique_Failed = new _Failed();

        private TriggerTokenValidationResult()
        {
        }

        public abstract int Tag { get; }

        public static TriggerTokenValidationResult Failed => _unique_Failed;

        public static TriggerTokenValidationResult NewSuccess(InitiatorContext item) => new Success(item);

        public bool IsFailed => this.Tag == Tags.Failed;

        public bool IsSuccess => this.Tag == Tags.Success;

        [Serializable]
        internal sealed class _Failed : TriggerTokenValidationResult
        {
            public override int Tag => Tags.Failed;
        }

        [Serializable]
        public sealed class Success : TriggerTokenValidationResult
        {
            internal Success(InitiatorContext item)
            {
                this.Item = item;
            }

            public InitiatorContext Item { get; }

            public override int Tag => Tags.Success;
        }
    }
}
