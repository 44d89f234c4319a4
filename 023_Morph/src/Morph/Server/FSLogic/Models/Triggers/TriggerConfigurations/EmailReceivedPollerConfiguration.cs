using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that polls a mailbox folder through an e-mail connector and fires on the messages its filter lets
    /// through.
    /// </summary>
    [Serializable]
    public sealed class EmailReceivedPollerConfiguration : PollerConfiguration
    {
        public EmailReceivedPollerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan pollingInterval, ConnectorName connectorName, EmailReceivedPollerFilter filter, EmailReceivedPolledFolder folder,
            DocumentVersion documentVersion)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.pollingInterval = pollingInterval;
            this.connectorName = FSharpOption<ConnectorName>.Some(connectorName);
            this.Filter = filter;
            this.Folder = folder;
            this.documentVersion = documentVersion;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan PollingInterval => this.pollingInterval;

        public EmailReceivedPollerFilter Filter { get; }

        public EmailReceivedPolledFolder Folder { get; }

        public override string Description => "E-mail received in " + (this.Folder is EmailReceivedPolledFolder.Custom custom ? custom.folderName : "Inbox");

        public override PollerType PollerType => PollerType.EmailReceivedPoller;
    }

    /// <summary>
    /// The folder an e-mail poller reads: the inbox or a folder by name (an F# union).
    /// </summary>
    [Serializable]
    public abstract class EmailReceivedPolledFolder : IEquatable<EmailReceivedPolledFolder>
    {
        private EmailReceivedPolledFolder()
        {
        }

        public static EmailReceivedPolledFolder Inbox { get; } = new _Inbox();

        public static EmailReceivedPolledFolder NewCustom(string folderName) => new Custom(folderName);

        public bool IsInbox => this is _Inbox;

        public bool IsCustom => this is Custom;

        public bool Equals(EmailReceivedPolledFolder other) =>
            other is not null && (this is Custom c ? other is Custom o && string.Equals(c.folderName, o.folderName, StringComparison.Ordinal) : other is _Inbox);

        public override bool Equals(object obj) => this.Equals(obj as EmailReceivedPolledFolder);

        public override int GetHashCode() => this is Custom c ? StringComparer.Ordinal.GetHashCode(c.folderName ?? "") : 0;

        [Serializable]
        public sealed class _Inbox : EmailReceivedPolledFolder
        {
        }

        [Serializable]
        public sealed class Custom : EmailReceivedPolledFolder
        {
            internal Custom(string folderName)
            {
                this.folderName = folderName;
            }

            public string folderName { get; }
        }
    }
}

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    /// <summary>
    /// The messages an e-mail poller fires for: sender, subject, read state and attachments, each applied when checked.
    /// </summary>
    [Serializable]
    public sealed class EmailReceivedPollerFilter : PollerFilterBase
    {
        public EmailReceivedPollerFilter(FilterOptionalStringValue senderIs, FilterOptionalStringValue emailSubject,
            FilterTValue<ReadState> readState, FilterTValue<AttachmentState> attachments)
        {
            this.SenderIs = senderIs;
            this.EmailSubject = emailSubject;
            this.ReadState = readState;
            this.Attachments = attachments;
        }

        public FilterOptionalStringValue SenderIs { get; }

        public FilterOptionalStringValue EmailSubject { get; }

        public FilterTValue<ReadState> ReadState { get; }

        public FilterTValue<AttachmentState> Attachments { get; }

        public override string FilterType => "EmailReceivedPollerFilter";

        public override bool IsTheSameAs(PollerFilterBase another) =>
            another is EmailReceivedPollerFilter other && Equals(other.SenderIs, this.SenderIs) && Equals(other.EmailSubject, this.EmailSubject)
            && Equals(other.ReadState, this.ReadState) && Equals(other.Attachments, this.Attachments);
    }

    /// <summary>
    /// Whether a message has been read (an F# union of cases without fields, written as an element named as the
    /// caller asks holding the case name).
    /// </summary>
    [Serializable]
    public sealed class ReadState : IHasToXml, IEquatable<ReadState>
    {
        private ReadState(string name)
        {
            this.Name = name;
        }

        internal string Name { get; }

        public static ReadState Read { get; } = new ReadState(nameof(Read));

        public static ReadState UnRead { get; } = new ReadState(nameof(UnRead));

        public bool IsRead => this.Name == nameof(Read);

        public bool IsUnRead => this.Name == nameof(UnRead);

        public XElement ToXml(string name) => new XElement(name, this.Name);

        public bool Equals(ReadState other) => other is not null && other.Name == this.Name;

        public override bool Equals(object obj) => this.Equals(obj as ReadState);

        public override int GetHashCode() => this.Name.GetHashCode();

        public override string ToString() => this.Name;
    }

    /// <summary>
    /// Which attachments a message may have (an F# union of cases without fields).
    /// </summary>
    [Serializable]
    public sealed class AttachmentState : IHasToXml, IEquatable<AttachmentState>
    {
        private AttachmentState(string name)
        {
            this.Name = name;
        }

        internal string Name { get; }

        public static AttachmentState Any { get; } = new AttachmentState(nameof(Any));

        public static AttachmentState WithoutAttachments { get; } = new AttachmentState(nameof(WithoutAttachments));

        public static AttachmentState NoneOrImages { get; } = new AttachmentState(nameof(NoneOrImages));

        public static AttachmentState NonImage { get; } = new AttachmentState(nameof(NonImage));

        public bool IsAny => this.Name == nameof(Any);

        public bool IsWithoutAttachments => this.Name == nameof(WithoutAttachments);

        public bool IsNoneOrImages => this.Name == nameof(NoneOrImages);

        public bool IsNonImage => this.Name == nameof(NonImage);

        public XElement ToXml(string name) => new XElement(name, this.Name);

        public bool Equals(AttachmentState other) => other is not null && other.Name == this.Name;

        public override bool Equals(object obj) => this.Equals(obj as AttachmentState);

        public override int GetHashCode() => this.Name.GetHashCode();

        public override string ToString() => this.Name;
    }
}
