using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Base of every trigger configuration of a task (schedule, listener, poller, gateway push): the trigger's id with
    /// its owner, the notes and the document version that changes on each save.
    /// </summary>
    [Serializable]
    public abstract class TriggerSourceConfiguration
    {
        // ReSharper disable InconsistentNaming

        internal CompositeTriggerSourceId id;

        internal FSharpOption<string> notes;

        internal DocumentVersion documentVersion;

        // ReSharper restore InconsistentNaming

        public CompositeTriggerSourceId Id => this.id;

        public FSharpOption<string> Notes => this.notes;

        public DocumentVersion DocumentVersion => this.documentVersion;

        /// <summary>
        /// The kind of the trigger: a schedule, or a poller, listener or gateway push of its type.
        /// </summary>
        public NotificationSourceType TriggerType => this switch
        {
            PollerConfiguration poller => NotificationSourceType.NewPoller(poller.PollerType),
            ListenerConfiguration listener => NotificationSourceType.NewListener(listener.ListenerType),
            GatewayPushConfiguration push => NotificationSourceType.NewGatewayPush(push.GatewayPushType),
            _ => NotificationSourceType.Scheduler
        };

        /// <summary>
        /// The configuration as XML text (see NotificationSourceConfigurationReader, which reads it back).
        /// </summary>
        public string ToSerializedString() => NotificationSourceConfigurationReader.ToXml(this).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
    }
}
