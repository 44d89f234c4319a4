using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A task trigger as the tasks API maps it: the create request becomes the stored configuration, the configuration with
// its run data answers as the trigger DTO, and a patch changes only what it names.
public class TriggerMappersTests
{
    [Fact]
    public async Task A_poller_trigger_is_created_answered_with_its_poller_status_and_patched()
    {
        var mapper = new FakePollerTriggerMapper();
        var request = new CreateFakePollerTriggerRequestDto
        {
            Switch = TriggerSwitchDto.Enabled,
            ConnectorName = "source",
            PollingInterval = new TaskTimeSpanDto { Value = 5, Measurement = TaskRunTimeLimitMeasurementDto.Minutes },
            Filter = new FakePollerFilterDto { PreconditionString1 = new FilterFieldDataDto<string> { Value = "ready", IsChecked = true } },
        };

        var config = await mapper.CreateConfiguration(Guid.NewGuid(), request, null);
        var executed = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var metrics = new TriggerMetrics(FSharpOption<DateTime>.None, FSharpOption<DateTime>.Some(executed),
            FSharpOption<string>.Some("connector offline"), FSharpOption<string>.None, true);
        var dto = (FakePollerTriggerDto)mapper.ConvertToDto(TriggerSegmentDto.Filter, config, new TriggerDataModel(metrics, config, null));

        Assert.Equal(config.Id.AsString(), dto.TriggerId);
        Assert.Equal(executed, dto.Status.LastExecuted);
        Assert.Equal("connector offline", dto.Status.ErrorMessage);
        Assert.True(dto.Status.HasState);
        Assert.Equal("ready", dto.Filter.PreconditionString1!.Value);

        var (patched, _) = await mapper.ApplyPatch(config, "[{\"op\":\"replace\",\"path\":\"/notes\",\"value\":\"night run\"}]", new ModelStateDictionary(), null);

        Assert.Equal(config.Id, patched.Id);
        Assert.Equal("night run", patched.Notes.Value);
        var patchedDto = (FakePollerTriggerDto)mapper.ConvertToDto(TriggerSegmentDto.Filter, patched, new TriggerDataModel(metrics, patched, null));
        Assert.Equal("ready", patchedDto.Filter.PreconditionString1!.Value);
    }
    // An e-mail poller as the client sends it (the wire names of the 022 enums): the stored configuration keeps the
    // custom folder, the unread state and "without attachments", and answers with them.
    [Fact]
    public async Task An_email_poller_request_is_stored_with_its_folder_and_filter_and_answered_back()
    {
        var mapper = new EmailReceivedPollerTriggerMapper();
        var request = mapper.Deserialize("{\"switch\":\"Enabled\",\"connectorName\":\"mailbox\",\"pollingInterval\":{\"value\":5,\"measurement\":\"Minutes\"}," +
            "\"folder\":{\"folderKind\":1,\"name\":\"Invoices\"},\"filter\":{\"readState\":{\"value\":\"unread\",\"isChecked\":true},\"attachmentState\":{\"value\":\"none\",\"isChecked\":true}}}");

        var config = (Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations.EmailReceivedPollerConfiguration)await mapper.CreateConfiguration(Guid.NewGuid(), request, null);
        var metrics = new TriggerMetrics(FSharpOption<DateTime>.None, FSharpOption<DateTime>.None, FSharpOption<string>.None, FSharpOption<string>.None, false);
        var dto = (Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller.EmailReceivedPollerTriggerDto)mapper.ConvertToDto(TriggerSegmentDto.Filter, config, new TriggerDataModel(metrics, config, null));

        Assert.Equal("Invoices", Assert.IsType<Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations.EmailReceivedPolledFolder.Custom>(config.Folder).folderName);
        Assert.True(config.Filter.ReadState.RawValue.IsUnRead);
        Assert.True(config.Filter.Attachments.RawValue.IsWithoutAttachments);
        Assert.Equal("Invoices", dto.Folder!.Name);
        Assert.Equal(Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller.AttachmentStateDto.None, dto.Filter.AttachmentState!.Value);
        Assert.Equal(Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller.ReadStateDto.Unread, dto.Filter.ReadState!.Value);
    }
}
