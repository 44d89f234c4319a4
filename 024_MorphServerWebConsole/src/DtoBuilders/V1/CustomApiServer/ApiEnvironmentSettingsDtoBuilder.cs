/*
 * Converts custom API server environment settings between the web DTO shape and the FSLogic model,
 * in both directions. The public ToModel and ToDto hand each nested part to a private overload for
 * authentication, error handling, proxy options, request samples or endpoint editing. Each
 * overload maps one value to one matching case and throws NotSupportedException for anything it
 * does not list. The class keeps no state, so its methods can be called in any order. Converting
 * to the model also adds a newly generated document version and the current UTC time, and
 * converting back to the DTO leaves both out.
 */
using System;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.Dto.V1.CustomApiServer.Environments;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class ApiEnvironmentSettingsDtoBuilder
    {
        /// <summary>
        /// Builds a model from an editor-supplied DTO. The authentication, error-handling and proxy
        /// parts go to private overloads that throw ArgumentNullException on null, so a DTO missing
        /// any of them fails here instead of producing a partial model.
        /// </summary>
        public static FSLogic.Models.CustomApiServer.ApiServerEnvironmentSettings ToModel(
            ApiEnvironmentSettingsDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return new FSLogic.Models.CustomApiServer.ApiServerEnvironmentSettings(
                baseUrlPath: dto.BaseUrlPath,
                environmentFilesPath: PathUtilityHelper.NormalizePathBackslash(dto.EnvironmentFilesPath, false),
                errorHandlingOptions: ToModel(dto.ServerErrorHandlingOptions),
                requestSamples: Parse(dto.RequestSamples),
                endpointEditing: Parse(dto.EndpointEditing),
                authenticationMode: ToModel(dto.Authentication),
                documentVersion: FSLogic.Models.DocumentVersion.GenerateNew(),
                documentInfo: new FSLogic.Models.CustomApiServer.ApiEnvironmentDocumentInfoEditor(
                    lastModifyDate: DateTime.UtcNow),
                proxyOptions: ToModel(dto.ProxyOptions));
        }

        /// <summary>
        /// Reverse mapping for showing stored settings. The model's version and document info are
        /// not copied. Each nested part goes through a ToDto or Parse overload that throws
        /// NotSupportedException on a case it does not recognise.
        /// </summary>
        public static ApiEnvironmentSettingsDto ToDto(FSLogic.Models.CustomApiServer.ApiServerEnvironmentSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var environmentSettings = settings;

            return new ApiEnvironmentSettingsDto
            {
                BaseUrlPath = environmentSettings.BaseUrlPath,
                ServerErrorHandlingOptions = ToDto(environmentSettings.ErrorHandlingOptions),
                RequestSamples = Parse(environmentSettings.RequestSamples),
                EndpointEditing = Parse(environmentSettings.EndpointEditing),
                Authentication = ToDto(environmentSettings.AuthenticationMode),
                EnvironmentFilesPath = environmentSettings.EnvironmentBasePath,
                ProxyOptions = ToDto(environmentSettings.ProxyOptions)
            };
        }

        /// <summary>
        /// ApiKeyLocation and ApiKeyPropertyName are read only for APIKeys. There the location
        /// picks the case and the property name becomes the header name or the URL parameter name.
        /// For example, APIKeys with UrlParameter and name "key" gives
        /// NewAPIKeys(NewUrlParameter("key")).
        /// </summary>
        private static FSLogic.Models.CustomApiServer.AuthenticationMode ToModel(AuthenticationDto dtoAuthentication)
        {
            if (dtoAuthentication == null)
            {
                throw new ArgumentNullException(nameof(dtoAuthentication));
            }

            var authenticationModeDto = dtoAuthentication.AuthenticationMode;
            switch (authenticationModeDto)
            {
                case AuthenticationModeDto.None:
                    return FSLogic.Models.CustomApiServer.AuthenticationMode.None;
                case AuthenticationModeDto.HttpBasic:
                    return FSLogic.Models.CustomApiServer.AuthenticationMode.HttpBasic;
                case AuthenticationModeDto.WindowsIdentity:
                    return FSLogic.Models.CustomApiServer.AuthenticationMode.WindowsIdentity;
                case AuthenticationModeDto.APIKeys:
                {
                    switch (dtoAuthentication.ApiKeyLocation)
                    {
                        case ApiKeyLocationDto.RequestHeader:
                            return FSLogic.Models.CustomApiServer.AuthenticationMode.NewAPIKeys(
                                FSLogic.Models.CustomApiServer.APIKeyLocation.NewRequestHeader(
                                    dtoAuthentication.ApiKeyPropertyName));

                        case ApiKeyLocationDto.UrlParameter:
                            return FSLogic.Models.CustomApiServer.AuthenticationMode.NewAPIKeys(
                                FSLogic.Models.CustomApiServer.APIKeyLocation.NewUrlParameter(
                                    dtoAuthentication.ApiKeyPropertyName));
                    }
                    // Reached when the mode is APIKeys but the location is neither RequestHeader
                    // nor UrlParameter. The inner switch has no default, so control falls through
                    // to this throw.
                    throw new NotSupportedException();
                }
                // Any mode outside the four listed ones is rejected, not treated as None.
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Checks the three simple cases first and only then the API key case. For None, HttpBasic
        /// and WindowsIdentity only AuthenticationMode is set, so the key location and name keep
        /// their default values.
        /// </summary>
        private static AuthenticationDto ToDto(FSLogic.Models.CustomApiServer.AuthenticationMode model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (model.IsNone)
            {
                return new AuthenticationDto
                {
                    AuthenticationMode = AuthenticationModeDto.None
                };
            }

            if (model.IsHttpBasic)
            {
                return new AuthenticationDto
                {
                    AuthenticationMode = AuthenticationModeDto.HttpBasic
                };
            }

            if (model.IsWindowsIdentity)
            {
                return new AuthenticationDto
                {
                    AuthenticationMode = AuthenticationModeDto.WindowsIdentity
                };
            }

            // The pattern match exposes the location that the API key case carries. Its switch
            // sets ApiKeyPropertyName from headerName or from name. A location type not matched
            // there leaves the switch and reaches the final throw.
            if (model is FSLogic.Models.CustomApiServer.AuthenticationMode.APIKeys apiKeysMode)
            {
                switch (apiKeysMode.location)
                {
                    case FSLogic.Models.CustomApiServer.APIKeyLocation.RequestHeader header:
                        return new AuthenticationDto
                        {
                            AuthenticationMode = AuthenticationModeDto.APIKeys,
                            ApiKeyLocation = ApiKeyLocationDto.RequestHeader,
                            ApiKeyPropertyName = header.headerName
                        };
                    case FSLogic.Models.CustomApiServer.APIKeyLocation.UrlParameter query:
                        return new AuthenticationDto
                        {
                            AuthenticationMode = AuthenticationModeDto.APIKeys,
                            ApiKeyLocation = ApiKeyLocationDto.UrlParameter,
                            ApiKeyPropertyName = query.name
                        };
                }
            }

            // Reached for an authentication case not covered above, or for an API key location
            // other than a header or a URL parameter.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies both include flags unchanged and converts the response format through the
        /// model-to-DTO Parse overload.
        /// </summary>
        private static ErrorHandlingOptionsDto ToDto(
            FSLogic.Models.CustomApiServer.CustomApiErrorHandlingOptions model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new ErrorHandlingOptionsDto(
                includeWorkflowErrors: model.IncludeWorkflowErrors,
                includeConfigurationErrors: model.IncludeConfigurationErrors,
                format: Parse(model.Format));
        }

        /// <summary>
        /// Maps the model's Auto and Off cases to their DTO values. A model with neither flag set
        /// throws NotSupportedException.
        /// </summary>
        private static ProxyHeadersHandlingDto ToDto(FSLogic.Models.CustomApiServer.ProxyHeadersHandling model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var m = model;
            if (m.IsAuto) return ProxyHeadersHandlingDto.Auto;
            if (m.IsOff) return ProxyHeadersHandlingDto.Off;

            throw new NotSupportedException();
        }

        /// <summary>
        /// Wraps the converted header handling in a new proxy options DTO. A null HeadersHandling
        /// reaches the inner ToDto, which throws ArgumentNullException.
        /// </summary>
        private static ApiProxyOptionsDto ToDto(FSLogic.Models.CustomApiServer.ApiProxyOptions model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new ApiProxyOptionsDto
            {
                HeadersHandling = ToDto(model.HeadersHandling)
            };
        }

        /// <summary>
        /// Mirror of the error-options ToDto: the flags are copied as they are, and the format goes
        /// through the DTO-to-model Parse overload.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.CustomApiErrorHandlingOptions ToModel(
            ErrorHandlingOptionsDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return new FSLogic.Models.CustomApiServer.CustomApiErrorHandlingOptions(
                includeWorkflowErrors: dto.IncludeWorkflowErrors,
                includeConfigurationErrors: dto.IncludeConfigurationErrors,
                format: Parse(dto.Format));
        }

        /// <summary>
        /// Switches on the DTO value directly. Anything other than Auto or Off throws
        /// NotSupportedException.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.ProxyHeadersHandling ToModel(ProxyHeadersHandlingDto dto)
        {
            switch (dto)
            {
                case ProxyHeadersHandlingDto.Auto:
                    return FSLogic.Models.CustomApiServer.ProxyHeadersHandling.Auto;
                case ProxyHeadersHandlingDto.Off:
                    return FSLogic.Models.CustomApiServer.ProxyHeadersHandling.Off;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Builds proxy options from the DTO, carrying over only the header handling.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.ApiProxyOptions ToModel(ApiProxyOptionsDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return new FSLogic.Models.CustomApiServer.ApiProxyOptions(
                headersHandling: ToModel(dto.HeadersHandling));
        }

        /// <summary>
        /// The Parse overloads convert in both directions, and the parameter type chooses which one
        /// runs. A DTO-typed argument gives a model value, and a model-typed argument gives a DTO
        /// value. This one maps Json and XML; any other value leaves the switch and throws.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.ErrorResponseFormat Parse(
            ErrorResponseFormatDto format)
        {
            switch (format)
            {
                case ErrorResponseFormatDto.Json:
                    return FSLogic.Models.CustomApiServer.ErrorResponseFormat.Json;

                case ErrorResponseFormatDto.XML:
                    return FSLogic.Models.CustomApiServer.ErrorResponseFormat.XML;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns for the first flag that is set, testing Json before XML. If neither is set, it
        /// throws NotSupportedException.
        /// </summary>
        private static ErrorResponseFormatDto Parse(
            FSLogic.Models.CustomApiServer.ErrorResponseFormat format)
        {
            var m = format;
            if (m.IsJson) return ErrorResponseFormatDto.Json;
            if (m.IsXML) return ErrorResponseFormatDto.XML;

            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps Both, None and OnlyFailed. Any other value leaves the switch and throws.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.RequestSamples Parse(
            RequestSamplesDto requestSamplesDto)
        {
            switch (requestSamplesDto)
            {
                case RequestSamplesDto.Both:
                    return FSLogic.Models.CustomApiServer.RequestSamples.Both;

                case RequestSamplesDto.None:
                    return FSLogic.Models.CustomApiServer.RequestSamples.None;

                case RequestSamplesDto.OnlyFailed:
                    return FSLogic.Models.CustomApiServer.RequestSamples.OnlyFailed;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Tests IsBoth, IsNone and IsOnlyFailed in that order and returns the matching DTO value.
        /// If none is set, it throws NotSupportedException.
        /// </summary>
        private static RequestSamplesDto Parse(
            FSLogic.Models.CustomApiServer.RequestSamples requestSamples)
        {
            var m = requestSamples;

            if (m.IsBoth) return RequestSamplesDto.Both;
            if (m.IsNone) return RequestSamplesDto.None;
            if (m.IsOnlyFailed) return RequestSamplesDto.OnlyFailed;

            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps Enabled and Disabled. Any other value leaves the switch and throws.
        /// </summary>
        private static FSLogic.Models.CustomApiServer.EndpointEditing Parse(
            EndpointEditingDto endpointEditingDto)
        {
            switch (endpointEditingDto)
            {
                case EndpointEditingDto.Enabled:
                    return FSLogic.Models.CustomApiServer.EndpointEditing.Enabled;

                case EndpointEditingDto.Disabled:
                    return FSLogic.Models.CustomApiServer.EndpointEditing.Disabled;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Tests IsDisabled before IsEnabled. If neither flag is set, it throws
        /// NotSupportedException.
        /// </summary>
        private static EndpointEditingDto Parse(FSLogic.Models.CustomApiServer.EndpointEditing endpointEditing)
        {
            var m = endpointEditing;

            if (m.IsDisabled) return EndpointEditingDto.Disabled;
            if (m.IsEnabled) return EndpointEditingDto.Enabled;

            throw new NotSupportedException();
        }
    }
}
