/*
 * Filter for SharePoint list push triggers, with no fields beyond its base.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;

public sealed class SharePointListGatewayPushFilterDto : GatewayPushFilterBaseDto;
