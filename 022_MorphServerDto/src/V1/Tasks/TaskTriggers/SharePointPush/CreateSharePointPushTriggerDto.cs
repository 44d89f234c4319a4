/*
 * Create request for a SharePoint push trigger; every field comes from the generic gateway push
 * base.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;

public sealed class CreateSharePointPushTriggerDto : CreateGatewayPushTriggerRequestBaseDto<
    SharePointGatewayPushFilterDto>;
