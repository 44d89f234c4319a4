namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public enum OnPushReceivedActionEnum
{
    Nothing,
    TrigerTask,
    NewTriggerTask,
    DisabledBoundTask,
    NewDisabledBoundTask,
    TransferFilesAndPublishEvent
}
