/*
 * Create request for a SharePoint list push trigger; every field comes from the generic base.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;

public sealed class CreateSharePointListPushTriggerDto : CreateGatewayPushTriggerRequestBaseDto<
    SharePointListGatewayPushFilterDto>;
