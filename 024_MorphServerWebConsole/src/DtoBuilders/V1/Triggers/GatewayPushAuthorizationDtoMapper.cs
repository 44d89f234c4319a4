/*
 * Converts the runtime authorization state of a gateway push trigger into the API authorization
 * DTO. ExtractAuthorizationState reads the state from the trigger's operational state.
 * ToAuthorizationDto then maps each case of that state union to one of the DTO's factory methods,
 * with two helpers turning optional authorization info into a DTO or null.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public static class GatewayPushAuthorizationDtoMapper
    {
        /// <summary>
        /// Extract authorization state from trigger data model
        /// </summary>
        public static GatewayPushAuthorizationState ExtractAuthorizationState(this TriggerDataModel triggerDataModel)
        {
            // Only a GatewayPushOperational operational state carries an authorization state. Any
            // other operational state is reported as NotInitialized, which ToAuthorizationDto
            // turns into a Failure with the message "Not initialized".
            if (triggerDataModel.OperationalState is TriggerOperationalState.GatewayPushOperational operationalState)
            {
                return operationalState.Item.AuthorizationState;
            }
            
            return GatewayPushAuthorizationState.NotInitialized;
        }

        /// <summary>
        /// Convert domain authorization state to DTO
        /// </summary>
        public static AuthorizationStateDto ToAuthorizationDto(this GatewayPushAuthorizationState state)
        {
            if (state is null)
                throw new ArgumentNullException(nameof(state));

            // The guard arms for NotInitialized and NotAuthorized are tested through the Is
            // properties before the type patterns are tried. A state matched by no arm throws
            // NotSupportedException instead of producing a default DTO.
            return state switch
            {
                _ when state.IsNotInitialized => AuthorizationStateDto.Failure("Not initialized", null),
                _ when state.IsNotAuthorized => AuthorizationStateDto.NotAuthorized(),
                
                GatewayPushAuthorizationState.Authorized authorized => 
                    AuthorizationStateDto.Authorized(ToAuthorizationInfoDto(authorized.Item)),
                
                GatewayPushAuthorizationState.AuthorizationFailed failed => 
                    AuthorizationStateDto.AuthorizationFailed(failed.errorMessage, ToAuthorizationInfoDtoOption(failed.authInfo)),
                
                GatewayPushAuthorizationState.GatewayError gatewayError => 
                    ToAuthorizationInfoDtoOption(gatewayError.authInfo) is { } authInfo 
                        ? AuthorizationStateDto.Authorized(authInfo) 
                        : AuthorizationStateDto.Failure(gatewayError.errorMessage, null),
                
                GatewayPushAuthorizationState.Unknown unknown => 
                    AuthorizationStateDto.Failure(unknown.details, ToAuthorizationInfoDtoOption(unknown.authInfo)),
                
                _ => throw new NotSupportedException($"GatewayPushAuthorizationState {state} is not supported")
            };
        }

        /// <summary>
        /// Copies who authorized and when, field for field; the caller must pass a non-null info,
        /// since it is dereferenced directly.
        /// </summary>
        private static AuthorizationInfoDto ToAuthorizationInfoDto(AuthorizationInfo info)
        {
            return new AuthorizationInfoDto
            {
                AuthorizedBy = info.AuthorizedBy,
                AuthorizedOn = info.AuthorizedOn
            };
        }

        /// <summary>
        /// Bridges an F# option to a nullable reference: Some info yields a filled DTO and None
        /// yields null, which the DTO factories receive as their optional info argument.
        /// </summary>
        private static AuthorizationInfoDto ToAuthorizationInfoDtoOption(FSharpOption<AuthorizationInfo> authInfo)
        {
            return OptionExt.Match<AuthorizationInfo, AuthorizationInfoDto>(
                authInfo,
                ToAuthorizationInfoDto,
                () => null);
        }
    }
}
