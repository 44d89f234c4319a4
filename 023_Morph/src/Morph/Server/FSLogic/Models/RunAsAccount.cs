using System;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Which agent instance a run-as account is linked to: LinkedToAgent | PreparingToChangeAgent (a
    /// replacement is being started, the old agent still serves) | MigratingAgent (the replacement is
    /// known and starting; the old agent serves until the change completes). F# union shape.
    /// </summary>
    [Serializable]
    public abstract class RunAsAccountState
    {
        public static class Tags
        {
            public const int LinkedToAgent = 0;
            public const int PreparingToChangeAgent = 1;
            public const int MigratingAgent = 2;
        }

        private RunAsAccountState()
        {
        }

        public abstract int Tag { get; }

        /// <summary>The agent that serves the account now (during a migration, the old one).</summary>
        public abstract Guid AgentInstanceId { get; }

        public static RunAsAccountState NewLinkedToAgent(Guid agentInstanceId) => new LinkedToAgent(agentInstanceId);
        public static RunAsAccountState NewPreparingToChangeAgent(Guid agentInstanceId) => new PreparingToChangeAgent(agentInstanceId);
        public static RunAsAccountState NewMigratingAgent(Guid agentInstanceId, Guid migratingAgentInstanceId) => new MigratingAgent(agentInstanceId, migratingAgentInstanceId);

        public bool IsLinkedToAgent => this.Tag == Tags.LinkedToAgent;
        public bool IsPreparingToChangeAgent => this.Tag == Tags.PreparingToChangeAgent;
        public bool IsMigratingAgent => this.Tag == Tags.MigratingAgent;

        [Serializable]
        public sealed class LinkedToAgent : RunAsAccountState
        {
            internal LinkedToAgent(Guid agentInstanceId)
            {
                this.AgentInstanceId = agentInstanceId;
            }

            public override int Tag => Tags.LinkedToAgent;
            public override Guid AgentInstanceId { get; }
        }

        [Serializable]
        public sealed class PreparingToChangeAgent : RunAsAccountState
        {
            internal PreparingToChangeAgent(Guid agentInstanceId)
            {
                this.AgentInstanceId = agentInstanceId;
            }

            public override int Tag => Tags.PreparingToChangeAgent;
            public override Guid AgentInstanceId { get; }
        }

        [Serializable]
        public sealed class MigratingAgent : RunAsAccountState
        {
            internal MigratingAgent(Guid agentInstanceId, Guid migratingAgentInstanceId)
            {
                this.AgentInstanceId = agentInstanceId;
                this.MigratingAgentInstanceId = migratingAgentInstanceId;
            }

            public override int Tag => Tags.MigratingAgent;
            public override Guid AgentInstanceId { get; }
            public Guid MigratingAgentInstanceId { get; }
        }
    }

    /// <summary>
    /// A run-as account (a worker) with its settings and the agent instance it is linked to. An agent
    /// change goes PrepareChanging, StartMigrationTo the new agent, CompleteChangeAgent; until the
    /// change completes <see cref="AgentInstanceId"/> names the old agent, and completing a change that
    /// never started a migration links the account back to its agent.
    /// </summary>
    public class RunAsAccount
    {
        private readonly object _sync = new object();
        private RunAsAccountState _state;

        public RunAsAccount(RunAsAccountSettingsBase runAsAccountSettings, Guid agentInstanceId)
        {
            this.RunAsAccountSettings = runAsAccountSettings;
            this._state = RunAsAccountState.NewLinkedToAgent(agentInstanceId);
        }

        public RunAsAccountSettingsBase RunAsAccountSettings { get; }

        public Guid Id => this.RunAsAccountSettings.RunAsAccountId;

        public RunAsAccountRef RunAsAccountRef => RunAsAccountRef.FromId(this.Id);

        public string FullVisibleName => this.RunAsAccountSettings.FullVisibleName;

        public string ShortVisibleName => this.RunAsAccountSettings.ShortVisibleName;

        public RunAsAccountState MigrationState
        {
            get { lock (this._sync) { return this._state; } }
        }

        public Guid AgentInstanceId => this.MigrationState.AgentInstanceId;

        public void PrepareChanging()
        {
            lock (this._sync)
            {
                this._state = RunAsAccountState.NewPreparingToChangeAgent(this._state.AgentInstanceId);
            }
        }

        public void StartMigrationTo(Guid agentInstanceId)
        {
            lock (this._sync)
            {
                this._state = RunAsAccountState.NewMigratingAgent(this._state.AgentInstanceId, agentInstanceId);
            }
        }

        public void CompleteChangeAgent()
        {
            lock (this._sync)
            {
                this._state = this._state is RunAsAccountState.MigratingAgent migrating
                    ? RunAsAccountState.NewLinkedToAgent(migrating.MigratingAgentInstanceId)
                    : RunAsAccountState.NewLinkedToAgent(this._state.AgentInstanceId);
            }
        }
    }
}
