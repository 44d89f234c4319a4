/*
 * Converts module parameter bindings between the server's domain model and the API DTOs in both
 * directions: domain to DTO for display, DTO to domain when a module definition is compiled. Each
 * binding is a parameter name plus a binding source. The public methods handle the name and hand
 * the source to the matching source overload. Sources that carry a string (query parameter,
 * header, custom value) travel in the DTO's Value field, and every other kind is identified by its
 * type alone.
 */
using System;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer;
using CustomApiParameterBindings =
    Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource;
namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class ModuleParameterBindingDtoBuilder
    {
        //
        // Domain -> Dto (display)
        //
        public static ModuleParameterBindingDto ToDto(ParameterBinding model)
        {
            // A null binding fails at once with ArgumentNullException instead of producing a DTO
            // with empty fields.
            if (model is null) throw new ArgumentNullException(nameof(model));

            return new ModuleParameterBindingDto
            {
                ParameterName = model.ParameterName,
                BindingSource = ToDto(model.BindingSource)
            };
        }

        //
        // Dto -> Domain (compile)
        //
        public static ParameterBinding ToModel(ModuleParameterBindingDto dto)
        {
            if (dto is null) throw new ArgumentNullException(nameof(dto));

            // The name is passed through unchanged and is not checked here.
            return new ParameterBinding(
                parameterName: dto.ParameterName,
                bindingSource: ToModel(dto.BindingSource)
            );
        }

        //
        // BindingSource Domain -> Dto (display)
        //
        public static ModuleParameterBindingSourceDto ToDto(ParameterBindingSource model)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            // Kinds with a payload are matched by type first so their string can be copied into
            // Value; anything else falls through to the flag checks below.
            switch (model)
            {
                case CustomApiParameterBindings.UrlQueryParameter p:
                    return new ModuleParameterBindingSourceDto
                    {
                        BindingSourceType = ModuleParameterBindingSourceTypeDto.UrlQueryParameter,
                        Value = p.queryParameterName
                    };

                case CustomApiParameterBindings.RequestHeader h:
                    return new ModuleParameterBindingSourceDto
                    {
                        BindingSourceType = ModuleParameterBindingSourceTypeDto.RequestHeader,
                        Value = h.headerName
                    };

                case CustomApiParameterBindings.CustomValue cv:
                    return new ModuleParameterBindingSourceDto
                    {
                        BindingSourceType = ModuleParameterBindingSourceTypeDto.CustomValue,
                        Value = cv.value
                    };
            }

            // Payload-free kinds produce a DTO whose Value stays at its default, so readers must
            // not rely on Value for them.
            if (model.IsRequestBody)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.RequestBody
                };

            if (model.IsRequestIp)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.RequestIp
                };

            if (model.IsRequestUrl)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.RequestUrl
                };

            if (model.IsRequestHttpMethod)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.RequestHttpMethod
                };

            // This kind is produced for display even though the reverse conversion below rejects
            // it, so such a binding cannot be sent back through ToModel.
            if (model.IsUrlPathSegmentParameter)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.UrlPathSegmentParameter
                };

            if (model.IsCredentialIdentity)
                return new ModuleParameterBindingSourceDto
                {
                    BindingSourceType = ModuleParameterBindingSourceTypeDto.CredentialIdentity
                };

            // Reached only by a source that matched no typed case and set none of the checked
            // flags.
            throw new NotSupportedException();
        }

        //
        // BindingSource Dto -> Domain (compile)
        //
        private static ParameterBindingSource ToModel(ModuleParameterBindingSourceDto dto)
        {
            if (dto is null) throw new ArgumentNullException(nameof(dto));

            // The mapping depends only on BindingSourceType: for the three string-carrying kinds
            // Value is copied without checks, and for the others any Value sent is ignored.
            switch (dto.BindingSourceType)
            {
                case ModuleParameterBindingSourceTypeDto.UrlQueryParameter:
                    return CustomApiParameterBindings.NewUrlQueryParameter(dto.Value);

                case ModuleParameterBindingSourceTypeDto.RequestHeader:
                    return CustomApiParameterBindings.NewRequestHeader(dto.Value);

                case ModuleParameterBindingSourceTypeDto.CustomValue:
                    return CustomApiParameterBindings.NewCustomValue(dto.Value);

                case ModuleParameterBindingSourceTypeDto.UrlPathSegmentParameter:
                    // Bindings of this kind are expected to be removed before they reach this
                    // method; if one arrives, compiling the binding fails with a plain Exception
                    // rather than NotSupportedException.
                    throw new Exception(
                        $"{nameof(ModuleParameterBindingSourceTypeDto.UrlPathSegmentParameter)} must be excluded by server pre-filter");

                case ModuleParameterBindingSourceTypeDto.RequestBody:
                    return CustomApiParameterBindings.RequestBody;

                case ModuleParameterBindingSourceTypeDto.RequestIp:
                    return CustomApiParameterBindings.RequestIp;

                case ModuleParameterBindingSourceTypeDto.RequestUrl:
                    return CustomApiParameterBindings.RequestUrl;

                case ModuleParameterBindingSourceTypeDto.RequestHttpMethod:
                    return CustomApiParameterBindings.RequestHttpMethod;

                case ModuleParameterBindingSourceTypeDto.CredentialIdentity:
                    return CustomApiParameterBindings.CredentialIdentity;

                default:
                    // An enum value outside the listed members, such as one cast from an unknown
                    // integer, ends here.
                    throw new NotSupportedException();
            }
        }
    }
}
