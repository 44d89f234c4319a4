/*
 * Reduces a feature's runtime state to the DTO shape: disabled, initializing, operational, or an
 * error carrying a list of error entries. Data holds the state mapping that both public builders
 * share. The error helpers are lazy iterators, which Data forces at once with ToArray. The web
 * automation variant adds gateway and web space link details taken from the environment.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Morph.FSContracts;
    using Morph.Server.Dto.V1.Spaces;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.WebHooks;

    public static class SpaceFeatureStateDtoBuilder
    {
        /// <summary>
        /// Reloading is reported as Operational, the same as Operating. Each error variant gets its
        /// entries from its own helper. A state that matches no check throws NotSupportedException,
        /// so a new state variant must be handled here.
        /// </summary>
        private static SpaceFeatureStateDataDto Data<T>(SpaceFeatureState<T> state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));

            SpaceFeatureState<T> s = state;
            while (true)
            {
                if (s.IsDisabled) return new SpaceFeatureStateDataDto.Disabled();

                if (s.IsInitializing) return new SpaceFeatureStateDataDto.Initializing();

                if (s.IsOperating)
                    return new SpaceFeatureStateDataDto.Operational();

                if (s.IsReloading)
                    return new SpaceFeatureStateDataDto.Operational();

                if (s is SpaceFeatureState<T>.FatalLoadError fatalLoadError)
                    return new SpaceFeatureStateDataDto.Error(ToErrorDtoArray(fatalLoadError.Item).ToArray());

                if (s is SpaceFeatureState<T>.NotLicensed notLicensed)
                    return new SpaceFeatureStateDataDto.Error(ToLicenseErrorsDto(notLicensed.reason).ToArray());

                if (s is SpaceFeatureState<T>.ConfigurationError configurationError)
                    return new SpaceFeatureStateDataDto.Error(ToErrorDtoArray(configurationError.Item).ToArray());

                throw new NotSupportedException("Not supported Feature ModuleState");
            }
        }

        /// <summary>
        /// Produces one entry per reason string, each coded NotLicensed; an empty reason array
        /// yields an Error with no entries.
        /// </summary>
        private static IEnumerable<SpaceFeatureErrorDto> ToLicenseErrorsDto(string[] notLicensedReason)
        {
            foreach (var licensedError in notLicensedReason)
            {
                yield return new SpaceFeatureErrorDto() { ErrorText = licensedError, ErrorCode = "NotLicensed" };
            }
        }

        /// <summary>
        /// Yields the exception's own message and code, then, if present, its inner exception's
        /// message coded Generic, so the result has one or two entries. Because this is an
        /// iterator, the null check runs only when enumeration starts, which Data does immediately.
        /// </summary>
        private static IEnumerable<SpaceFeatureErrorDto> ToErrorDtoArray(FeatureInitializationException featureInitializationException)
        {
            if (featureInitializationException == null)
                throw new ArgumentNullException(nameof(featureInitializationException));

            yield return new SpaceFeatureErrorDto() { ErrorText = featureInitializationException.Message, ErrorCode = featureInitializationException.Code };
            if (featureInitializationException.InnerException != null)
                yield return new SpaceFeatureErrorDto() { ErrorText = featureInitializationException.InnerException.Message, ErrorCode = "Generic" };
        }

        /// <summary>
        /// Follows the same one-or-two-entry shape as the initialization overload, applied to
        /// configuration failures.
        /// </summary>
        private static IEnumerable<SpaceFeatureErrorDto> ToErrorDtoArray(FeatureConfigurationException featureConfigurationException)
        {
            if (featureConfigurationException == null)
                throw new ArgumentNullException(nameof(featureConfigurationException));

            yield return new SpaceFeatureErrorDto() { ErrorText = featureConfigurationException.Message, ErrorCode = featureConfigurationException.Code };
            if (featureConfigurationException.InnerException != null)
                yield return new SpaceFeatureErrorDto() { ErrorText = featureConfigurationException.InnerException.Message, ErrorCode = "Generic" };
        }

        public static SpaceFeatureStateDto ToDto<T>(SpaceFeatureState<T> state)
        {
            return new SpaceFeatureStateDto(Data(state));
        }

        /// <summary>
        /// The gateway flag is always filled. WebSpaceLink is set only when the environment holds a
        /// web space entity; otherwise it keeps whatever value the DTO starts with. The environment
        /// is not null-checked.
        /// </summary>
        public static WebAutomationFeatureStateDto ToWebAutomationFeatureStateDto(SpaceFeatureState<IWebAutomationFeature> state, WebAutomationEnvironment webAutomationEnvironment)
        {
            var dto = new WebAutomationFeatureStateDto(Data(state))
            {
                Gateway = new Morph.Server.Dto.V1.WebAutomation.Environment.WebAutomationGatewayDto()
                {
                    IsGatewayConfigured = webAutomationEnvironment.IsGatewayConfigured
                }
            };

            if ((webAutomationEnvironment.WebSpaceEntity.IsSome()))
            {
                dto.WebSpaceLink = Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation.WebAutomationEnvironmentDtoMapper.ToWebSpaceLinkDto(
                    webAutomationEnvironment.WebSpaceEntity.Value,
                    webAutomationEnvironment
                );
            }

            return dto;
        }
    }
}
