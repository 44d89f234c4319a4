using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What reading a trigger configuration from XML gives: the configuration, or the name of an element that holds
    /// no configuration this server knows.
    /// </summary>
    [Serializable]
    public abstract class TriggerReadResult
    {
        private TriggerReadResult()
        {
        }

        public static TriggerReadResult NewKnownConfiguration(TriggerSourceConfiguration item) => new KnownConfiguration(item);

        public static TriggerReadResult NewUnknownConfiguration(string item) => new UnknownConfiguration(item);

        [Serializable]
        public sealed class KnownConfiguration : TriggerReadResult
        {
            internal KnownConfiguration(TriggerSourceConfiguration item)
            {
                this.Item = item;
            }

            public TriggerSourceConfiguration Item { get; }
        }

        [Serializable]
        public sealed class UnknownConfiguration : TriggerReadResult
        {
            internal UnknownConfiguration(string item)
            {
                this.Item = item;
            }

            public string Item { get; }
        }
    }

    /// <summary>
    /// The XML form of a trigger configuration, written by <see cref="TriggerSourceConfiguration.ToSerializedString"/>
    /// and read back here: one element named after the configuration type, with the hook id, switch and document
    /// version as attributes, the notes and the type's own settings as child elements. The owner of the trigger is
    /// not written; the reader is given it.
    /// </summary>
    public sealed class NotificationSourceConfigurationReader
    {
        public static NotificationSourceConfigurationReader Instance { get; } = new NotificationSourceConfigurationReader();

        public TriggerReadResult ReadFromXml(XElement element, TriggerOwner owner)
        {
            var id = new CompositeTriggerSourceId(Guid.Parse((string)element.Attribute("Id")), owner);
            var @switch = (string)element.Attribute("Switch") == "Disabled" ? TriggerSwitch.Disabled : TriggerSwitch.Enabled;
            var notes = Option((string)element.Element("Notes"));
            var version = DocumentVersion.FromString((string)element.Attribute("DocumentVersion"));
            switch (element.Name.LocalName)
            {
                case nameof(SchedulerConfiguration):
                    return Known(new SchedulerConfiguration(id, @switch, notes, ReadSchedule(element.Element("Schedule").Elements().First()), version));
                case nameof(FileSystemListenerConfiguration):
                    var fileFilter = element.Element("Filter");
                    return Known(new FileSystemListenerConfiguration(id, @switch, notes, ReadTime(element, "DelayBeforeFiring"),
                        new FileSystemListenerFilter(ReadText(fileFilter, "FileNameContains"), ReadTexts(fileFilter, "FileExtensions"),
                            ReadNumber(fileFilter, "FileSizeGreaterThanKb"), ReadNumber(fileFilter, "FileSizeLessThanKb")),
                        version, ReadFileEvent((string)element.Element("FileEvent")), (string)element.Element("WatchFolder")));
                case nameof(FakeListenerConfiguration):
                    return Known(new FakeListenerConfiguration(id, @switch, notes, ReadTime(element, "DelayBeforeFiring"),
                        new FakeListenerFilter(ReadText(element.Element("Filter"), "PreconditionString1")), version));
                case nameof(FakePollerConfiguration):
                    return Known(new FakePollerConfiguration(id, @switch, notes, ReadTime(element, "PollingInterval"),
                        ConnectorName.FromString((string)element.Element("ConnectorName")),
                        new FakePollerFilter(ReadText(element.Element("Filter"), "PreconditionString1")), version));
                case nameof(EmailReceivedPollerConfiguration):
                    var mailFilter = element.Element("Filter");
                    var folder = element.Element("Folder");
                    return Known(new EmailReceivedPollerConfiguration(id, @switch, notes, ReadTime(element, "PollingInterval"),
                        ConnectorName.FromString((string)element.Element("ConnectorName")),
                        new EmailReceivedPollerFilter(ReadText(mailFilter, "SenderIs"), ReadText(mailFilter, "EmailSubject"),
                            ReadUnion(mailFilter, "ReadState", v => v == "UnRead" ? TriggerFilters.ReadState.UnRead : TriggerFilters.ReadState.Read),
                            ReadUnion(mailFilter, "Attachments", v => v switch
                            {
                                "Any" => AttachmentState.Any,
                                "NoneOrImages" => AttachmentState.NoneOrImages,
                                "NonImage" => AttachmentState.NonImage,
                                _ => AttachmentState.WithoutAttachments,
                            })),
                        (string)folder.Attribute("Kind") == "Custom" ? EmailReceivedPolledFolder.NewCustom(folder.Value) : EmailReceivedPolledFolder.Inbox,
                        version));
                case nameof(DbRowsAddedPollerConfiguration):
                    var field = element.Element("Condition").Element("Field");
                    return Known(new DbRowsAddedPollerConfiguration(id, @switch, notes, ReadTime(element, "PollingInterval"),
                        ConnectorName.FromString((string)element.Element("ConnectorName")), new DbRowsAddedPollerFilter(), (string)element.Element("TableName"),
                        field == null
                            ? DbRowsAddedTriggerCondition.TableRowCountIncreases
                            : DbRowsAddedTriggerCondition.NewFieldValueIncreases(new DbRowsAddedTriggerField((string)field.Attribute("Name"),
                                Enum.Parse<Morph.CSContracts.DbColumnType>((string)field.Attribute("DbColumnType")))),
                        version));
                case nameof(WebResponseChangedPollerConfiguration):
                    var connector = (string)element.Element("ConnectorName");
                    return Known(new WebResponseChangedPollerConfiguration(id, @switch, notes, ReadTime(element, "PollingInterval"),
                        connector == null ? FSharpOption<ConnectorName>.None : FSharpOption<ConnectorName>.Some(ConnectorName.FromString(connector)),
                        UrlMode.FromXml(element.Element("UrlMode")), Enum.Parse<Morph.CSContracts.WebRequestMethod>((string)element.Element("RequestMethod")),
                        (string)element.Element("RequestPath"), Option((string)element.Element("RequestBody")),
                        new WebResponseChangedPollerFilter(ReadCondition(element.Element("Condition"))), version));
                case nameof(DropboxGatewayPushConfiguration):
                    var dropboxFilter = element.Element("Filter");
                    return Known(new DropboxGatewayPushConfiguration(id, @switch, notes,
                        new DropboxGatewayPushFilter(XmlConvert.ToBoolean((string)dropboxFilter.Element("IncludeSubfolders")), ReadTexts(dropboxFilter, "FileExtensions")),
                        version, ReadGateway(element), Option((string)element.Element("WatchFolder"))));
                case nameof(SharePointGatewayPushConfiguration):
                    var sharePointFilter = element.Element("Filter");
                    return Known(new SharePointGatewayPushConfiguration(id, @switch, notes,
                        new SharePointGatewayPushFilter(XmlConvert.ToBoolean((string)sharePointFilter.Element("IncludeSubfolders")), ReadTexts(sharePointFilter, "FileExtensions")),
                        version, ReadGateway(element), Option((string)element.Element("SiteUrl")), Option((string)element.Element("PartitionId")),
                        Option((string)element.Element("PartitionName")), Option((string)element.Element("WatchFolder"))));
                case nameof(SharePointListGatewayPushConfiguration):
                    return Known(new SharePointListGatewayPushConfiguration(id, @switch, notes, new SharePointListGatewayPushFilter(), version,
                        ReadGateway(element), Option((string)element.Element("SiteUrl")), Option((string)element.Element("PartitionId")),
                        Option((string)element.Element("PartitionName"))));
                default:
                    return TriggerReadResult.NewUnknownConfiguration(element.Name.LocalName);
            }
        }

        /// <summary>
        /// The XML form of the configuration types this reader knows; another type throws.
        /// </summary>
        public static XElement ToXml(TriggerSourceConfiguration configuration)
        {
            var element = new XElement(configuration.GetType().Name,
                new XAttribute("Id", configuration.Id.HookId.ToString("D")),
                new XAttribute("DocumentVersion", configuration.DocumentVersion.AsString()));
            if (configuration.Notes != null) element.Add(new XElement("Notes", configuration.Notes.Value));
            switch (configuration)
            {
                case SchedulerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("Schedule", c.Schedule.XmlSerialize()));
                    break;
                case FileSystemListenerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("DelayBeforeFiring", c.DelayBeforeFiring.XmlSerialize()),
                        new XElement("Filter", Text("FileNameContains", c.Filter.FileNameContains), Texts("FileExtensions", c.Filter.FileExtensions),
                            Number("FileSizeGreaterThanKb", c.Filter.FileSizeGreaterThanKb), Number("FileSizeLessThanKb", c.Filter.FileSizeLessThanKb)),
                        new XElement("FileEvent", c.FileEvent), new XElement("WatchFolder", c.WatchFolder));
                    break;
                case FakeListenerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("DelayBeforeFiring", c.DelayBeforeFiring.XmlSerialize()),
                        new XElement("Filter", Text("PreconditionString1", c.Filter.PreconditionString1)));
                    break;
                case FakePollerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("PollingInterval", c.PollingInterval.XmlSerialize()), new XElement("ConnectorName", c.ConnectorName.Value.AsString()),
                        new XElement("Filter", Text("PreconditionString1", c.Filter.PreconditionString1)));
                    break;
                case EmailReceivedPollerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("PollingInterval", c.PollingInterval.XmlSerialize()), new XElement("ConnectorName", c.ConnectorName.Value.AsString()),
                        new XElement("Filter", Text("SenderIs", c.Filter.SenderIs), Text("EmailSubject", c.Filter.EmailSubject),
                            Union("ReadState", c.Filter.ReadState), Union("Attachments", c.Filter.Attachments)),
                        c.Folder is EmailReceivedPolledFolder.Custom custom
                            ? new XElement("Folder", new XAttribute("Kind", "Custom"), custom.folderName)
                            : new XElement("Folder", new XAttribute("Kind", "Inbox")));
                    break;
                case DbRowsAddedPollerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("PollingInterval", c.PollingInterval.XmlSerialize()), new XElement("ConnectorName", c.ConnectorName.Value.AsString()),
                        new XElement("TableName", c.TableName),
                        new XElement("Condition", c.Condition is DbRowsAddedTriggerCondition.FieldValueIncreases f
                            ? new XElement("Field", new XAttribute("Name", f.field.Name), new XAttribute("DbColumnType", f.field.DbColumnType))
                            : null));
                    break;
                case WebResponseChangedPollerConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("PollingInterval", c.PollingInterval.XmlSerialize()),
                        OptionalElement("ConnectorName", c.ConnectorName == null ? null : FSharpOption<string>.Some(c.ConnectorName.Value.AsString())),
                        c.UrlMode.ToXml("UrlMode"), new XElement("RequestMethod", c.RequestMethod), new XElement("RequestPath", c.RequestPath),
                        OptionalElement("RequestBody", c.RequestBody), Condition(c.Filter.TriggerCondition));
                    break;
                case DropboxGatewayPushConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("Filter", new XElement("IncludeSubfolders", c.Filter.IncludeSubfolders), Texts("FileExtensions", c.Filter.FileExtensions)),
                        Gateway(c.GatewayReference), OptionalElement("WatchFolder", c.WatchFolder));
                    break;
                case SharePointGatewayPushConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(new XElement("Filter", new XElement("IncludeSubfolders", c.Filter.IncludeSubfolders), Texts("FileExtensions", c.Filter.FileExtensions)),
                        Gateway(c.GatewayReference), OptionalElement("SiteUrl", c.SiteUrl), OptionalElement("PartitionId", c.PartitionId),
                        OptionalElement("PartitionName", c.PartitionName), OptionalElement("WatchFolder", c.WatchFolder));
                    break;
                case SharePointListGatewayPushConfiguration c:
                    element.SetAttributeValue("Switch", c.Switch);
                    element.Add(Gateway(c.GatewayReference), OptionalElement("SiteUrl", c.SiteUrl), OptionalElement("PartitionId", c.PartitionId),
                        OptionalElement("PartitionName", c.PartitionName));
                    break;
                default:
                    throw new NotSupportedException($"The trigger configuration {configuration.GetType().Name} has no XML form.");
            }
            return element;
        }

        private static TriggerReadResult Known(TriggerSourceConfiguration configuration) => TriggerReadResult.NewKnownConfiguration(configuration);

        private static FSharpOption<string> Option(string value) => value == null ? FSharpOption<string>.None : FSharpOption<string>.Some(value);

        private static XElement OptionalElement(string name, FSharpOption<string> value) => value == null ? null : new XElement(name, value.Value);

        private static TaskTimeSpan ReadTime(XElement element, string name) => TaskTimeSpan.NewFromXml(element.Element(name)?.Element("timespan"));

        private static XElement Text(string name, FilterOptionalStringValue value) =>
            new XElement(name, new XAttribute("Checked", value.IsChecked), value.RawValue == null ? null : new XElement("Value", value.RawValue.Value));

        private static FilterOptionalStringValue ReadText(XElement filter, string name)
        {
            var element = filter.Element(name);
            return new FilterOptionalStringValue(Option((string)element.Element("Value")), XmlConvert.ToBoolean((string)element.Attribute("Checked")));
        }

        private static XElement Union<T>(string name, FilterTValue<T> value) where T : IHasToXml =>
            new XElement(name, new XAttribute("Checked", value.IsChecked), value.RawValue.ToXml("Value"));

        private static FilterTValue<T> ReadUnion<T>(XElement filter, string name, Func<string, T> read) where T : IHasToXml
        {
            var element = filter.Element(name);
            return new FilterTValue<T>(read((string)element.Element("Value")), XmlConvert.ToBoolean((string)element.Attribute("Checked")));
        }

        private static XElement Texts(string name, FilterStringArrayValue value) =>
            new XElement(name, new XAttribute("Checked", value.IsChecked), (value.RawValue ?? Array.Empty<string>()).Select(v => new XElement("Value", v)));

        private static FilterStringArrayValue ReadTexts(XElement filter, string name)
        {
            var element = filter.Element(name);
            return new FilterStringArrayValue(element.Elements("Value").Select(v => v.Value).ToArray(), XmlConvert.ToBoolean((string)element.Attribute("Checked")));
        }

        private static XElement Number(string name, FilterOptionalUInt64Value value) =>
            new XElement(name, new XAttribute("Checked", value.IsChecked), value.RawValue == null ? null : new XElement("Value", value.RawValue.Value));

        private static FilterOptionalUInt64Value ReadNumber(XElement filter, string name)
        {
            var element = filter.Element(name);
            var value = element.Element("Value");
            return new FilterOptionalUInt64Value(value == null ? FSharpOption<ulong>.None : FSharpOption<ulong>.Some(XmlConvert.ToUInt64(value.Value)),
                XmlConvert.ToBoolean((string)element.Attribute("Checked")));
        }

        private static XElement Gateway(GatewayReference reference) =>
            new XElement("GatewayReference", new XAttribute("WebhookId", reference.WebhookId ?? ""), new XAttribute("TenantId", reference.TenantId ?? ""),
                new XAttribute("WebhookSecret", reference.WebhookSecret ?? ""));

        private static GatewayReference ReadGateway(XElement element)
        {
            var reference = element.Element("GatewayReference");
            return new GatewayReference((string)reference.Attribute("WebhookId"), (string)reference.Attribute("TenantId"), (string)reference.Attribute("WebhookSecret"));
        }

        private static FileEventsNotifySource ReadFileEvent(string value) => value switch
        {
            "FileAppears" => FileEventsNotifySource.FileAppears,
            "FileChanges" => FileEventsNotifySource.FileChanges,
            "FileDeleted" => FileEventsNotifySource.FileDeleted,
            _ => throw new FormatException($"Unknown file event {value}."),
        };

        /// <summary>
        /// The schedule element is the one its XmlSerialize writes, named after the schedule type (as the scheduler
        /// job files hold it).
        /// </summary>
        private static readonly string[] CodeGroups = { "Group200", "Group400", "Group500" };

        private static readonly string[] Changes = { "ToNone", "ToSome", "ToDifferent" };

        private static ChangeType ReadChange(string value) => value == "ToNone" ? ChangeType.ToNone : value == "ToSome" ? ChangeType.ToSome : ChangeType.ToDifferent;

        /// <summary>
        /// A web response condition: its case as the Kind attribute, with the case's fields.
        /// </summary>
        private static XElement Condition(WebResponseTriggerCondition condition)
        {
            var element = new XElement("Condition", new XAttribute("Kind", condition.GetType().Name.TrimStart('_')));
            switch (condition)
            {
                case WebResponseTriggerCondition.RequestStatus c:
                    element.SetAttributeValue("Status", c.condition.IsNoResponse ? "NoResponse" : "AnyResponse");
                    break;
                case WebResponseTriggerCondition.StatusCodeChanged c:
                    element.Add(c.Item.Select(x => x.Value.ToXml(new XElement("Group", new XAttribute("Code", CodeGroups[x.Key.Tag])))));
                    break;
                case WebResponseTriggerCondition.HeaderChanged c:
                    element.Add(new XAttribute("Header", c.headerName), c.missingBehavior.ToXml("Missing"));
                    break;
                case WebResponseTriggerCondition.BodyStatusChanged c:
                    element.Add(c.condition.ToXml("Body"));
                    break;
                case WebResponseTriggerCondition.JsonPathChanged c:
                    element.Add(new XAttribute("Path", c.path), new XAttribute("Change", Changes[c.change.Tag]), c.missingBehavior.ToXml("Missing"));
                    break;
                case WebResponseTriggerCondition.XmlPathChanged c:
                    element.Add(new XAttribute("Path", c.path), new XAttribute("Change", Changes[c.change.Tag]), c.missingBehavior.ToXml("Missing"));
                    break;
                case WebResponseTriggerCondition.TextPresence c:
                    element.Add(new XAttribute("Text", c.text), new XAttribute("Presence", c.condition.IsPresent ? "Present" : "NotPresent"));
                    break;
            }

            return element;
        }

        private static WebResponseTriggerCondition ReadCondition(XElement element) => (string)element.Attribute("Kind") switch
        {
            "RequestStatus" => WebResponseTriggerCondition.NewRequestStatus((string)element.Attribute("Status") == "NoResponse" ? ResponseStatus.NoResponse : ResponseStatus.AnyResponse),
            "StatusCodeChanged" => WebResponseTriggerCondition.NewStatusCodeChanged(new FSharpMap<WebResponseHttpCodeGroup, TriggerAction>(element.Elements("Group").Select(g =>
                Tuple.Create((string)g.Attribute("Code") == "Group500" ? WebResponseHttpCodeGroup.Group500 : (string)g.Attribute("Code") == "Group400" ? WebResponseHttpCodeGroup.Group400 : WebResponseHttpCodeGroup.Group200,
                    TriggerAction.FromXml(g))))),
            "HeaderChanged" => WebResponseTriggerCondition.NewHeaderChanged((string)element.Attribute("Header"), MissingBehavior.FromXml(element.Element("Missing"))),
            "BodyChanged" => WebResponseTriggerCondition.BodyChanged,
            "BodyStatusChanged" => WebResponseTriggerCondition.NewBodyStatusChanged(BodyStatus.FromXml(element.Element("Body"))),
            "JsonPathChanged" => WebResponseTriggerCondition.NewJsonPathChanged((string)element.Attribute("Path"), ReadChange((string)element.Attribute("Change")), MissingBehavior.FromXml(element.Element("Missing"))),
            "XmlPathChanged" => WebResponseTriggerCondition.NewXmlPathChanged((string)element.Attribute("Path"), ReadChange((string)element.Attribute("Change")), MissingBehavior.FromXml(element.Element("Missing"))),
            _ => WebResponseTriggerCondition.NewTextPresence((string)element.Attribute("Text"),
                (string)element.Attribute("Presence") == "NotPresent" ? TriggerFilters.TextPresence.NotPresent : TriggerFilters.TextPresence.Present),
        };

        private static ScheduleBase ReadSchedule(XElement element) => element.Name.LocalName switch
        {
            "NoSchedule" => new NoScheduleFactory().FromXml(element),
            "OnceSchedule" => new OnceScheduleFactory().FromXml(element),
            "HourlySchedule" => new HourlyScheduleFactory().FromXml(element),
            "DailySchedule" => new DailyScheduleFactory().FromXml(element),
            "ContinuousSchedule" => new ContinuousScheduleFactory().FromXml(element),
            "MonthlySchedule" => new MonthlyScheduleFactory().FromXml(element),
            _ => throw new FormatException($"Unknown schedule {element.Name.LocalName}."),
        };
    }
}
