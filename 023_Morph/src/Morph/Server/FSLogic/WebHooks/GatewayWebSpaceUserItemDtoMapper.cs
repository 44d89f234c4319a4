using System;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class GatewayWebSpaceUserItemDtoMapper
    {
        /// <summary>
        /// Only User and Developer are accepted. Guest and TenantUser throw, even though
        /// mapWebTaskVisibility produces them.
        /// </summary>
        internal static WebSpaceAclRole ToModel(WebSpaceUserRole dto)
        {
            switch (dto)
            {
                case WebSpaceUserRole.User:
                    return WebSpaceAclRole.User;
                case WebSpaceUserRole.Developer:
                    return WebSpaceAclRole.Developer;
                default:
                    throw new Exception($"Not supported type of role {dto}");
            }
        }

        /// <summary>
        /// Id and Email must both be present; null, empty or whitespace-only values throw before
        /// the identity is built.
        /// </summary>
        internal static WebSpaceUserIdentity toUserIdentity(WebSpaceUserDto webSpaceUserDto)
        {
            if (String.IsNullOrWhiteSpace(webSpaceUserDto.Id))
            {
                throw new Exception("webSpaceUserDto.Id is null or empty");
            }
            if (String.IsNullOrWhiteSpace(webSpaceUserDto.Email))
            {
                throw new Exception("webSpaceUserDto.Email is null or empty");
            }
            return new WebSpaceUserIdentity(webSpaceUserDto.Id, webSpaceUserDto.Email);
        }

        /// <summary>
        /// A user of the gateway web space as an ACL item of it: its gateway id, its identity and role (as above) and its
        /// state (suspension with its reason, blocking by domain). The item does not keep the web space it was read from.
        /// </summary>
        internal static WebSpaceAclItem ToWebSpaceAclItem(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceUserDto dto)
        {
            var suspensionReason = string.IsNullOrEmpty(dto.SuspensionReason) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(dto.SuspensionReason);
            return new WebSpaceAclItem(dto.Id, toUserIdentity(dto), ToModel(dto.Role), new WebSpaceUserState(dto.IsSuspended, suspensionReason, dto.IsBlockedByDomain));
        }
    }
}
