/*
 * Converts a webhook gateway entry into its DTO by switching on which of two shapes it has. A
 * fully configured webhook fills the trigger, space and task fields. An orphaned one leaves them
 * null and reports its error text. Errors is set in both handled cases and is empty when there is
 * no error.
 */
using System;
using System.Collections.Generic;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using static Morph.Server.FSLogic.Models.WebHookGateway.TriggerWebhookInfo;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Gateway;

public static class TriggerWebhookInfoDtoMapper
{
  public static TriggerWebhookInfoDto ToDto(
    FSLogic.Models.WebHookGateway.TriggerWebhookInfo model,
    Triggers.ITriggerDtoMapper triggerMapper)
  {
    var dto = new TriggerWebhookInfoDto();
    var errorsList = new List<string>();
    switch (model)
    {
      case FullyConfigured fullyConfigured:
        var item = fullyConfigured.Item;
        // The trigger is mapped with no extra segments.
        dto.Trigger = triggerMapper.ToDto(Triggers.TriggerSegmentDto.None, item.TriggerDataModel);
        dto.SpaceName = item.Space.Name;
        dto.TaskId = item.Job.ID;
        dto.TaskName = item.Job.ProjectName;
        dto.TaskNotes = item.Job.Note;
        break;
      case OrphanedWebhook orphanedWebhook:
        var error = orphanedWebhook.Item;
        dto.Trigger = null;
        dto.SpaceName = null;
        dto.TaskId = null;
        dto.TaskName = null;
        dto.TaskNotes = null;
        // The orphan's error text becomes the only entry in Errors.
        errorsList.Add(error.Error);
        break;
      // Any other subtype throws and names its runtime type. A null model also reaches this case,
      // and model.GetType() then throws NullReferenceException instead.
      default:
        throw new ArgumentOutOfRangeException(nameof (model), "Unknown TriggerWebhookInfo type: " + model.GetType().FullName);
    }
    dto.Errors = errorsList.ToArray();
    return dto;
  }
}
