/*
 * Builds the initiator section of a journal entry from an InitiatorContext: a category, a subtype,
 * an optional secondary subtype, an optional client IP and an identity. Serialize first gets the
 * identity and authentication labels from InitiatorLabels. It then switches on the initiator kind
 * (APICall, System, User) to fill the category and subtypes, and splits System further by its own
 * subtype. The client IP is converted to text last, and the assembled section goes through
 * DataOrFailIfAnyPropertyIsNull. Unknown initiator kinds and unknown system subtypes throw.
 */
namespace Morph.Server.FSLogic.ActionsJournal
{
  using System;
  using App.Connectors;
  using Microsoft.FSharp.Core;
  using Morph.Server.FSLogic.Models;
  using Morph.CSContracts.Util;

  public static class InitiatorSectionSerializer
  {
    public static SerializedInitiatorContextSection Serialize(InitiatorContext initiatorContext)
    {
      // Every non-throwing branch below assigns category, subtype and secondarySubtype, so the
      // null! placeholders are always replaced before use. The F# option locals use null to stand
      // for None.
      string category = null!;
      string subtype = null!;
      string? secondarySubtype = null;
      FSharpOption<string>? ipAddress = null;
      FSharpOption<string>? authentication = null;

      // Item1 becomes the section's identity. Item2 is reused as the secondary subtype for API and
      // user initiators.
      Tuple<string, string> identityLabels = InitiatorLabels.GetInitiatorIdentity(
        initiatorContext.initiatorAuthentication, initiatorContext.userIdentity);
      string identity = identityLabels.Item1;
      string authenticationLabel = identityLabels.Item2;

      switch (initiatorContext.initiator)
      {
        case InitiatorType.APICall apiCall:
          // The limit passed to AbbreviateWithEllipsis works out to 200 - 3 - 1 = 196. A null user
          // agent yields an empty subtype instead.
          category = "APICall";
          // Caution: the user agent is sent by the client. The field
          // is artificially limited to 200 symbols
          subtype = apiCall._ac.userAgent == null ? string.Empty :
                    StringUtil.AbbreviateWithEllipsis(apiCall._ac.userAgent, 200 - "...".Length - 1);
          secondarySubtype = authenticationLabel;
          break;
        case InitiatorType.System systemInitiator:
          category = "System";

          // The secondary subtype records, as text, which scheduled task, watcher, endpoint,
          // module, task or trigger hook started the action.
          switch (systemInitiator._e.subtype)
          {
            case InitiatorSystemSubtype.Scheduler schedulerCall:
              subtype = "Scheduler";
              secondarySubtype = schedulerCall._taskId.ToString();
              break;

            case InitiatorSystemSubtype.FileWatcher watcherCall:
              subtype = "FileWatcher";
              secondarySubtype = watcherCall._fileWatcherId.ToString();
              break;

            case InitiatorSystemSubtype.WebHook webHook:
              subtype = "WebHook";
              secondarySubtype = webHook._endpointId;
              break;

            case InitiatorSystemSubtype.SystemModule systemModule:
              subtype = "SystemModule";
              secondarySubtype = systemModule._name;
              break;

            case InitiatorSystemSubtype.TaskCompleted taskCompleted:
              subtype = "TaskCompleted";
              secondarySubtype = taskCompleted._taskId.ToString();
              break;

            case InitiatorSystemSubtype.TaskFailed taskFailed:
              subtype = "TaskFailed";
              secondarySubtype = taskFailed._taskId.ToString();
              break;

            case InitiatorSystemSubtype.ExtWebTaskExecutionNotification extTaskExecutionNotification:
              subtype = "ExtWebTask";
              secondarySubtype = extTaskExecutionNotification._gatewayWebTaskId;
              break;

            case InitiatorSystemSubtype.TaskTrigger triggeredTaskNotification:
              subtype = "TaskTrigger";
              secondarySubtype = triggeredTaskNotification._compositeTriggerSourceId._hookId.ToString();
              break;

            default:
              throw new Exception("Unknown system origin type");
          } // switch

          break;

        case InitiatorType.User userInitiator:
          category = "User";

          // The cases are checked in order, so a subtype with none of IsWeb, IsExcelAddon or
          // IsSFTP set is labelled Desktop rather than rejected.
          switch (userInitiator._u.subtype)
          {
            case { IsWeb: true }: subtype = "Web"; break;
            case { IsExcelAddon: true }: subtype = "ExcelAddon"; break;
            case { IsSFTP: true }: subtype = "SFTP"; break;
            default: subtype = "Desktop"; break;
          } // switch

          secondarySubtype = authenticationLabel;
          break;

        default: throw new Exception("Unknown initiator type");
      } // switch

      FSharpOption<System.Net.IPAddress>? clientIp = initiatorContext.clientDetails.ClientIpAsOption();
      ipAddress = clientIp != null ? FSharpOption<string>.Some(clientIp.Value.ToString()) : null;

      // Arguments are passed in the order the section's constructor expects, with identity placed
      // after ipAddress.
      return new SerializedInitiatorContextSection(
        category,
        subtype,
        secondarySubtype,
        ipAddress,
        identity,
        authentication
      ).DataOrFailIfAnyPropertyIsNull();
    }
  }
}
