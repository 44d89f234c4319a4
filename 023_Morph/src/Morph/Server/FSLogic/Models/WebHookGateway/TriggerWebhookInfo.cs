using System;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// What a gateway webhook maps to (an F# union): the trigger of a task in a space, or nothing, with the reason.
    /// </summary>
    [Serializable]
    public abstract class TriggerWebhookInfo
    {
        private TriggerWebhookInfo()
        {
        }

        public static TriggerWebhookInfo NewFullyConfigured(TriggerWebhookTarget item) => new FullyConfigured(item);

        public static TriggerWebhookInfo NewOrphanedWebhook(OrphanedWebhookError item) => new OrphanedWebhook(item);

        public bool IsFullyConfigured => this is FullyConfigured;

        public bool IsOrphanedWebhook => this is OrphanedWebhook;

        [Serializable]
        public sealed class FullyConfigured : TriggerWebhookInfo
        {
            internal FullyConfigured(TriggerWebhookTarget item)
            {
                this.Item = item;
            }

            public TriggerWebhookTarget Item { get; }
        }

        [Serializable]
        public sealed class OrphanedWebhook : TriggerWebhookInfo
        {
            internal OrphanedWebhook(OrphanedWebhookError item)
            {
                this.Item = item;
            }

            public OrphanedWebhookError Item { get; }
        }
    }

    /// <summary>
    /// The trigger a webhook starts, with the task and space it belongs to (an F# record).
    /// </summary>
    [Serializable]
    public sealed class TriggerWebhookTarget
    {
        public TriggerWebhookTarget(TriggerDataModel triggerDataModel, IServerSpace space, ServerJob job)
        {
            this.TriggerDataModel = triggerDataModel;
            this.Space = space;
            this.Job = job;
        }

        public TriggerDataModel TriggerDataModel { get; }

        public IServerSpace Space { get; }

        public ServerJob Job { get; }
    }

    /// <summary>
    /// Why a webhook maps to no trigger (an F# record).
    /// </summary>
    [Serializable]
    public sealed class OrphanedWebhookError
    {
        public OrphanedWebhookError(string error)
        {
            this.Error = error;
        }

        public string Error { get; }
    }
}
