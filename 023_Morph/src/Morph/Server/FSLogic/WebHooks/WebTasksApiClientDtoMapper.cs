/*
 * Builds the web task DTOs sent to the gateway when a task is created or updated. Both builders
 * fill the same fields from the task configuration, including name, description, parameter form
 * and visibility, and both put the task in the Staging state. The update request differs only in
 * carrying the existing task's Id.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class WebTasksApiClientDtoMapper
    {
        /// <summary>
        /// Prepare a DTO for sending a "Create WebTask" request
        /// </summary>
        internal static WebTaskDto ToCreateWebTaskDto(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebTaskConfiguration model, SyncTag newETag)
        {
            // No Id is set here, so the request describes a new task; the new sync tag's
            // identifier is sent as the ETag string.
            return new WebTaskDto
            {
                Name = model.name,
                WebSpaceId = gatewayWebSpaceFqn.externalWebSpaceId,
                Summary = TextDtoMapper.ToDto(model.description),
                WebTaskState = WebTaskState.Staging,
                ParametersForm = ParametersFormDtoMapper.ToDto(model.parameterBindings),
                ETag = newETag._id.ToString(),
                Visibility = mapWebTaskVisibility(model.visibility)
            };
        }

        /// <summary>
        /// Prepare a DTO for sending an "Update WebTask" request
        /// </summary>
        internal static WebTaskDto ToUpdateWebTaskDto(GatewayWebTaskFqn gatewayWebTaskFqn, WebTaskConfiguration model, SyncTag newETag)
        {
            // Both the task Id and the web space Id come from the task's own fully qualified name.
            return new WebTaskDto
            {
                Id = gatewayWebTaskFqn.externalWebTaskId,
                Name = model.name,
                WebSpaceId = gatewayWebTaskFqn.externalWebSpaceId,
                Summary = TextDtoMapper.ToDto(model.description),
                WebTaskState = WebTaskState.Staging,
                ParametersForm = ParametersFormDtoMapper.ToDto(model.parameterBindings),
                ETag = newETag._id.ToString(),
                Visibility = mapWebTaskVisibility(model.visibility)
            };
        }

        /// <summary>
        /// Hidden maps to User, Developers to Developer, Anyone to Guest and TenantUsers to
        /// TenantUser; other tags throw. GatewayWebSpaceUserItemDtoMapper.ToModel accepts only User
        /// and Developer, so Guest and TenantUser values would not pass through that mapper.
        /// </summary>
        internal static WebSpaceUserRole mapWebTaskVisibility(WebTaskVisibility webTaskVisibility)
        {
            switch (webTaskVisibility.Tag)
            {
                case WebTaskVisibility.Tags.Hidden:
                    return WebSpaceUserRole.User;
                case WebTaskVisibility.Tags.Developers:
                    return WebSpaceUserRole.Developer;
                case WebTaskVisibility.Tags.Anyone:
                    return WebSpaceUserRole.Guest;
                case WebTaskVisibility.Tags.TenantUsers:
                    return WebSpaceUserRole.TenantUser;
                default:
                    throw new Exception("WebTaskVisibility is not supported");
            }
        }
    }
}
