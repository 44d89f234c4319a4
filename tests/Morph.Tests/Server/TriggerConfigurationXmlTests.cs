using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Xunit;

namespace Morph.Tests.Server;

// A trigger configuration travels to the trigger host as XML text: what its writer gives, the reader reads back
// with the same settings, under the owner the reader is given; an element of a configuration it does not know is
// reported, not read.
public class TriggerConfigurationXmlTests
{
    static T RoundTrip<T>(T configuration) where T : TriggerSourceConfiguration
    {
        var read = NotificationSourceConfigurationReader.Instance.ReadFromXml(XElement.Parse(configuration.ToSerializedString()), configuration.Id.TriggerOwner);
        var known = Assert.IsType<TriggerReadResult.KnownConfiguration>(read);
        Assert.Equal(configuration.Id, known.Item.Id);
        Assert.Equal(configuration.DocumentVersion, known.Item.DocumentVersion);
        return Assert.IsType<T>(known.Item);
    }

    [Fact]
    public void A_file_listener_and_a_dropbox_push_trigger_read_back_as_written()
    {
        var listener = new FileSystemListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.Some("watch exports"), TaskTimeSpan.NewSeconds(3),
            new FileSystemListenerFilter(new FilterOptionalStringValue(FSharpOption<string>.Some("report"), true),
                new FilterStringArrayValue(new[] { ".csv", ".xlsx" }, true),
                new FilterOptionalUInt64Value(FSharpOption<ulong>.Some(10), true), new FilterOptionalUInt64Value(FSharpOption<ulong>.None, false)),
            DocumentVersion.NewDocumentVersion("v1"), FileEventsNotifySource.FileChanges, "/data/in");

        var read = RoundTrip(listener);
        Assert.True(read.Switch.IsEnabled);
        Assert.Equal("watch exports", read.Notes.Value);
        Assert.Equal(TimeSpan.FromSeconds(3), read.DelayBeforeFiring.ToTimespan());
        Assert.True(read.Filter.IsTheSameAs(listener.Filter));
        Assert.True(read.FileEvent.IsFileChanges);
        Assert.Equal("/data/in", read.WatchFolder);

        var push = new DropboxGatewayPushConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())), TriggerSwitch.Disabled,
            FSharpOption<string>.None, new DropboxGatewayPushFilter(true, FilterStringArrayValue.None()), DocumentVersion.NewDocumentVersion("v2"),
            new GatewayReference("hook", "tenant", "secret"), FSharpOption<string>.None);

        var readPush = RoundTrip(push);
        Assert.True(readPush.Switch.IsDisabled);
        Assert.Null(readPush.Notes);
        Assert.Null(readPush.WatchFolder);
        Assert.True(readPush.Filter.IsTheSameAs(push.Filter));
        Assert.Equal(push.GatewayReference, readPush.GatewayReference);
    }

    [Fact]
    public void A_schedule_trigger_keeps_its_schedule_and_an_unknown_element_is_reported()
    {
        var scheduler = new SchedulerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())), TriggerSwitch.Enabled,
            FSharpOption<string>.None, new HourlySchedule(15), DocumentVersion.NewDocumentVersion("v3"));
        Assert.Equal(scheduler.Description, RoundTrip(scheduler).Description);

        var mail = new EmailReceivedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewMinutes(5), ConnectorName.FromString("mailbox"),
            new EmailReceivedPollerFilter(new FilterOptionalStringValue(FSharpOption<string>.Some("billing@example.org"), true),
                new FilterOptionalStringValue(FSharpOption<string>.None, false),
                new FilterTValue<ReadState>(ReadState.UnRead, true), new FilterTValue<AttachmentState>(AttachmentState.NonImage, false)),
            EmailReceivedPolledFolder.NewCustom("Invoices"), DocumentVersion.NewDocumentVersion("v4"));
        var readMail = RoundTrip(mail);
        Assert.True(readMail.Filter.IsTheSameAs(mail.Filter));
        Assert.Equal(mail.Folder, readMail.Folder);
        Assert.Equal("mailbox", readMail.ConnectorName.Value.AsString());
        Assert.Equal(TimeSpan.FromMinutes(5), readMail.PollingInterval.ToTimespan());

        var rows = new DbRowsAddedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewMinutes(1), ConnectorName.FromString("orders"), new DbRowsAddedPollerFilter(), "dbo.orders",
            DbRowsAddedTriggerCondition.NewFieldValueIncreases(new DbRowsAddedTriggerField("id", Morph.CSContracts.DbColumnType.Number)),
            DocumentVersion.NewDocumentVersion("v5"));
        var readRows = RoundTrip(rows);
        Assert.Equal(rows.Condition, readRows.Condition);
        Assert.Equal("dbo.orders", readRows.TableName);

        var codes = new Microsoft.FSharp.Collections.FSharpMap<WebResponseHttpCodeGroup, TriggerAction>(new[] { Tuple.Create(WebResponseHttpCodeGroup.Group500, TriggerAction.Fire) });
        var web = new WebResponseChangedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewMinutes(1), FSharpOption<ConnectorName>.None, UrlMode.FullUrl, Morph.CSContracts.WebRequestMethod.Post,
            "http://localhost/status", FSharpOption<string>.Some("{}"), new WebResponseChangedPollerFilter(WebResponseTriggerCondition.NewStatusCodeChanged(codes)),
            DocumentVersion.NewDocumentVersion("v6"));
        var readWeb = RoundTrip(web);
        Assert.Equal(web.Description, readWeb.Description);
        Assert.Equal(codes, Assert.IsType<WebResponseTriggerCondition.StatusCodeChanged>(readWeb.Filter.TriggerCondition).Item);

        var unknown = NotificationSourceConfigurationReader.Instance.ReadFromXml(
            new XElement("TimerConfiguration", new XAttribute("Id", Guid.NewGuid()), new XAttribute("DocumentVersion", "v")), TriggerOwner.Service);
        Assert.Equal("TimerConfiguration", Assert.IsType<TriggerReadResult.UnknownConfiguration>(unknown).Item);
    }
}
