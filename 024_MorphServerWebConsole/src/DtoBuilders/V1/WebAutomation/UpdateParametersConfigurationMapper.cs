/*
 * Converts web-task parameter settings between the API DTOs and the domain model, in both
 * directions. ToModel combines a project DTO and a parameters DTO into an
 * UpdateParametersConfiguration and translates each item through Map. ToUpdateDto works the other
 * way from a WebTaskParametersConfiguration and translates each binding through MapToDto. Both
 * per-item translators pair every binding source kind with one enum value and throw
 * NotSupportedException for anything else, so a new kind must be added to both switches. The class
 * is static and keeps no state.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class UpdateParametersConfigurationMapper
{
    #region Map from DTO to model
    
    /// <summary>
    /// Neither argument is null-checked. A null projectDto or parametersDto falls back through the
    /// null-conditional operators instead of throwing, unlike ToUpdateDto and Map.
    /// </summary>
    public static UpdateParametersConfiguration ToModel(WebTaskUpdateProjectDto projectDto,
        WebTaskUpdateParametersConfigurationDto parametersDto)
    {
        // A null projectDto yields a null path here, and that null is handed to the option helper.
        var projectPath = OptionExt.SomeIfNotNullOrEmptyString(projectDto?.ProjectPath);
        // A missing parameters DTO means default values are not shown.
        var showDefaultParameterValues = parametersDto?.ShowDefaultParameterValues ?? false;
        // A null parametersDto gives an empty binding array. If parametersDto is present but Items
        // is null, Select throws. ToArray runs Map at once, so a null item or an unknown source
        // type throws here rather than later.
        var bindings = parametersDto?.Items.Select(Map).ToArray() ?? Array.Empty<ConfigureParameterBinding>();
        return new UpdateParametersConfiguration(projectPath, showDefaultParameterValues, bindings);
    }
    
    #endregion
    
    #region Map to DTO
    
    /// <summary>
    /// Only the default-value flag and the bindings are carried over. The project path is not part
    /// of this DTO. A null model is rejected, unlike in ToModel.
    /// </summary>
    public static WebTaskUpdateParametersConfigurationDto ToUpdateDto(WebTaskParametersConfiguration model)
    {
        if (model is null) throw new ArgumentNullException(nameof(model));
        
        return new WebTaskUpdateParametersConfigurationDto
        {
            ShowDefaultParameterValues = model.ShowDefaultParameterValues,
            Items = model.ParametersBindings.Select(MapToDto).ToArray()
        };
    }

    /// <summary>
    /// The five kinds that carry no data are matched first by their guards. The two kinds that
    /// carry a string are matched after them by type pattern, so that string can be read.
    /// </summary>
    private static WebTaskUpdateParameterConfigurationDto MapToDto(WebTaskParameterBinding model)
    {
        switch (model.BindingSource)
        {
            // `var _` matches any value, so the `when` guard alone decides. The switch works as an
            // if/else chain over the Is* flags.
            case var _ when model.BindingSource.IsNotProvided:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.NotProvided
                };
            case var _ when model.BindingSource.IsWebUserEmail:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.WebUserEmail
                };
            case var _ when model.BindingSource.IsWebUserIp:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.WebUserIp
                };
            case var _ when model.BindingSource.IsWebUserIpV6:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.WebUserIpV6
                };
            case var _ when model.BindingSource.IsWebUserAgent:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.WebUserAgent
                };
            // The constant is stored in DefaultValue. Map reads it back from that same field, so
            // DefaultValue means "constant" or "user default" depending on BindingSourceType.
            case WebTaskParameterBindingSource.ConstantValue bindingSource:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.ConstantValue,
                    DefaultValue = bindingSource.value
                };
            case WebTaskParameterBindingSource.AssignedByUser bindingSource:
                return new WebTaskUpdateParameterConfigurationDto
                {
                    Name = model.Parameter.Name,
                    BindingSourceType = WebTaskParameterBindingSourceTypeDto.AssignedByUser,
                    DefaultValue = bindingSource.defaultValue
                };
            // A binding source that matches no case aborts the whole ToUpdateDto call.
            default:
                throw new NotSupportedException();
        }
    }
    
    #endregion
    
    #region Map from UpdateDto to model
    
    /// <summary>
    /// Inverse of MapToDto. Each enum value selects one binding source, and the parameter is
    /// identified only by dto.Name.
    /// </summary>
    private static ConfigureParameterBinding Map(WebTaskUpdateParameterConfigurationDto dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        switch (dto.BindingSourceType)
        {
            case WebTaskParameterBindingSourceTypeDto.AssignedByUser:
                // A null DefaultValue becomes an empty string. For example, an AssignedByUser DTO
                // with DefaultValue null yields NewAssignedByUser(""), and that maps back to
                // DefaultValue "" rather than null.
                var assignedByUserSource = WebTaskParameterBindingSource.NewAssignedByUser(dto.DefaultValue ?? string.Empty);
                return new ConfigureParameterBinding(dto.Name, assignedByUserSource);
            
            case WebTaskParameterBindingSourceTypeDto.ConstantValue:
                var constantValueSource = WebTaskParameterBindingSource.NewConstantValue(dto.DefaultValue ?? string.Empty);
                return new ConfigureParameterBinding(dto.Name, constantValueSource);
            
            // For this kind and the four kinds below it, any DefaultValue sent in the DTO is
            // dropped.
            case WebTaskParameterBindingSourceTypeDto.NotProvided:
                return new ConfigureParameterBinding(dto.Name, WebTaskParameterBindingSource.NotProvided);
            
            case WebTaskParameterBindingSourceTypeDto.WebUserEmail:
                return new ConfigureParameterBinding(dto.Name, WebTaskParameterBindingSource.WebUserEmail);

            case WebTaskParameterBindingSourceTypeDto.WebUserAgent:
                return new ConfigureParameterBinding(dto.Name, WebTaskParameterBindingSource.WebUserAgent);

            case WebTaskParameterBindingSourceTypeDto.WebUserIpV6:
                return new ConfigureParameterBinding(dto.Name, WebTaskParameterBindingSource.WebUserIpV6);

            case WebTaskParameterBindingSourceTypeDto.WebUserIp:
                return new ConfigureParameterBinding(dto.Name, WebTaskParameterBindingSource.WebUserIp);

            // Any value outside the listed members, such as an integer cast to the enum, throws
            // NotSupportedException.
            default:
                throw new NotSupportedException();
        }
    }
    
    #endregion
}
