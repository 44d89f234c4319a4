using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Why a space's triggers move to another trigger host (an F# union): the space's run-as account changed (old
    /// and new account), the account's agent was recycled (old and new agent instance), or the same account was
    /// restarted.
    /// </summary>
    [Serializable]
    public abstract class InitiateHandoverReason
    {
        public static class Tags
        {
            public const int ByRunAsAccountId = 0;
            public const int ByAgentInstanceId = 1;
            public const int SameRunAsAccountId = 2;
        }

        private InitiateHandoverReason()
        {
        }

        public abstract int Tag { get; }

        public static InitiateHandoverReason NewByRunAsAccountId(Guid oldRunAsAccountId, Guid newRunAsAccountId) =>
            new ByRunAsAccountId(oldRunAsAccountId, newRunAsAccountId);

        public static InitiateHandoverReason NewByAgentInstanceId(Guid oldAgentInstanceId, Guid newAgentInstanceId) =>
            new ByAgentInstanceId(oldAgentInstanceId, newAgentInstanceId);

        public static InitiateHandoverReason NewSameRunAsAccountId(Guid runAsAccountId) => new SameRunAsAccountId(runAsAccountId);

        public bool IsByRunAsAccountId => this.Tag == Tags.ByRunAsAccountId;
        public bool IsByAgentInstanceId => this.Tag == Tags.ByAgentInstanceId;
        public bool IsSameRunAsAccountId => this.Tag == Tags.SameRunAsAccountId;

        [Serializable]
        public sealed class ByRunAsAccountId : InitiateHandoverReason
        {
            internal readonly Guid _oldRunAsAccountId;
            internal readonly Guid _newRunAsAccountId;
            internal ByRunAsAccountId(Guid oldRunAsAccountId, Guid newRunAsAccountId) { this._oldRunAsAccountId = oldRunAsAccountId; this._newRunAsAccountId = newRunAsAccountId; }
            public override int Tag => Tags.ByRunAsAccountId;
            public Guid oldRunAsAccountId => this._oldRunAsAccountId;
            public Guid newRunAsAccountId => this._newRunAsAccountId;
        }

        [Serializable]
        public sealed class ByAgentInstanceId : InitiateHandoverReason
        {
            internal readonly Guid _oldAgentInstanceId;
            internal readonly Guid _newAgentInstanceId;
            internal ByAgentInstanceId(Guid oldAgentInstanceId, Guid newAgentInstanceId) { this._oldAgentInstanceId = oldAgentInstanceId; this._newAgentInstanceId = newAgentInstanceId; }
            public override int Tag => Tags.ByAgentInstanceId;
            public Guid oldAgentInstanceId => this._oldAgentInstanceId;
            public Guid newAgentInstanceId => this._newAgentInstanceId;
        }

        [Serializable]
        public sealed class SameRunAsAccountId : InitiateHandoverReason
        {
            internal readonly Guid _runAsAccountId;
            internal SameRunAsAccountId(Guid runAsAccountId) { this._runAsAccountId = runAsAccountId; }
            public override int Tag => Tags.SameRunAsAccountId;
            public Guid runAsAccountId => this._runAsAccountId;
        }
    }
}
