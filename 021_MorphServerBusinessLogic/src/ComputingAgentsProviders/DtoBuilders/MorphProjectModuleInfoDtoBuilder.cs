/*
 * Converts a project's module listing between the agent RPC DTOs and server models, reusing
 * MorphProjectDetailsDtoBuilder for each module's parameters and
 * ProjectSignatureVerificationResultDtoBuilder for the signature check.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
///     Converter between internal business logic and remote agent DTOs
/// </summary>
public static class MorphProjectModuleInfoDtoBuilder
{
    /// <summary>
    /// Only this converter checks for null; the other three dereference their argument directly, so
    /// a null argument there ends in NullReferenceException.
    /// </summary>
    public static MorphProjectModuleInfoCollectionDto ToDto(MorphProjectModuleInfoCollection model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new MorphProjectModuleInfoCollectionDto
        {
            Modules = model.Modules.Select(ToDto).ToArray(),
            DefaultNote = model.DefaultNote,
            ProjectSignatureVerificationResult =
                ProjectSignatureVerificationResultDtoBuilder.ToDto(model.ProjectSignatureVerificationResult)
        };
    }

    /// <summary>
    /// Each parameter goes through ToDto(MorphParameter), which throws for a null or unsupported
    /// parameter.
    /// </summary>
    public static MorphProjectModuleInfoDto ToDto(MorphProjectModuleInfo model)
    {
        return new MorphProjectModuleInfoDto
        {
            ModuleName = model.ModuleName,
            IsDefault = model.IsDefault,
            Parameters = model.Parameters.Select(MorphProjectDetailsDtoBuilder.ToDto).ToArray()
        };
    }

    /// <summary>
    /// Passes the signature result, default note and converted modules in the order the constructor
    /// takes them.
    /// </summary>
    public static MorphProjectModuleInfoCollection ToModel(MorphProjectModuleInfoCollectionDto dto)
    {
        return new MorphProjectModuleInfoCollection(
            ProjectSignatureVerificationResultDtoBuilder.ToModel(dto.ProjectSignatureVerificationResult),
            dto.DefaultNote,
            dto.Modules.Select(ToModel).ToArray());
    }

    /// <summary>
    /// Parameters convert through ToModel(MorphParameterDto), so an unknown parameter subtype fails
    /// the whole module.
    /// </summary>
    public static MorphProjectModuleInfo ToModel(MorphProjectModuleInfoDto dto)
    {
        return new MorphProjectModuleInfo(dto.ModuleName, dto.IsDefault,
            dto.Parameters.Select(MorphProjectDetailsDtoBuilder.ToModel).ToArray());
    }
}
