/*
 * Maps a single HTTP method binding between the model and the DTO. On the way out, the model's own
 * parameter bindings come first and any bindings taken from the custom route follow them. On the
 * way back, a HEAD method becomes an empty binding; other methods keep their module name and their
 * defined parameter bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class EndpointMethodDtoBuilder
{
    public static EndpointMethodDto ToDto(HttpActionMethodBindingConfiguration bindingConfigurationModel,
        FSharpOption<CustomRoute> customRoute)
    {
        if (bindingConfigurationModel == null)
        {
            throw new ArgumentNullException(nameof(bindingConfigurationModel));
        }

        List<ModuleParameterBindingDto> parameterBindings = new ();

        parameterBindings.AddRange(bindingConfigurationModel.ParameterBindings.Select(ModuleParameterBindingDtoBuilder.ToDto));

        // Route bindings are appended after the model's bindings. For example, two model bindings
        // and one route parameter give three entries, with the route one last.
        customRoute.MatchSome(x =>
        {
            parameterBindings.AddRange(x.ParametersAsBindingSources.Select(ModuleParameterBindingDtoBuilder.ToDto));
        });
        
        var returnItem = new EndpointMethodDto()
        {
            HttpMethod = bindingConfigurationModel.HttpMethod,
            ModuleName = bindingConfigurationModel.StartupModule.name.AsNullableString(),
            ParameterBindings = parameterBindings.ToArray()
        };
        return returnItem;
    }

    public static HttpActionMethodBindingConfiguration ToModel(EndpointMethodDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // A HEAD method keeps no module and no parameters: any ModuleName and ParameterBindings in
        // the DTO are ignored, and the default startup module is used.
        if (ApiHttpMethods.IsHead(dto.HttpMethod))
        {
            return new HttpActionMethodBindingConfiguration(dto.HttpMethod, "",
                StartupModule.Default(), Array.Empty<ParameterBinding>());
        }

        // Bindings whose source type is Undefined are dropped. A binding with a null source still
        // passes the pattern and goes to ToModel. A null list gives no bindings.
        var parameterBindings = dto.ParameterBindings?.Where(x => x.BindingSource is not { BindingSourceType: ModuleParameterBindingSourceTypeDto.Undefined })
            .Select(ModuleParameterBindingDtoBuilder.ToModel)
            .ToList() ?? new List<ParameterBinding>();

        return new HttpActionMethodBindingConfiguration(dto.HttpMethod, "",
            StartupModule.NewStartupModule(dto.ModuleName.SomeIfNotNullOrEmptyString()),
            parameterBindings.ToArray());
    }
}
