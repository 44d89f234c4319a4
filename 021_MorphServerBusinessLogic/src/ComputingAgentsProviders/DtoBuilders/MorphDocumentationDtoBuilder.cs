/*
 * Maps documentation-generation requests and responses between server models and their RPC DTOs,
 * with one ToDto and one ToModel for each message. Each method rejects a null argument with
 * ArgumentNullException and copies fields one to one. The request's repository token is converted
 * by RepositoryTokenDtoBuilder in both directions.
 */
using System;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class MorphDocumentationDtoBuilder
{
    /// <summary>
    /// The project path is copied as is, and the repository token is handed to
    /// RepositoryTokenDtoBuilder.
    /// </summary>
    public static MorphGenerateDocumentationRequestDto ToDto(MorphGenerateDocumentationRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new MorphGenerateDocumentationRequestDto()
        {
            ProjectPath = model.ProjectPath,
            RepositoryToken = RepositoryTokenDtoBuilder.ToDto(model.RepositoryToken)
        };
    }

    public static MorphGenerateDocumentationRequest ToModel(MorphGenerateDocumentationRequestDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        return new MorphGenerateDocumentationRequest
        {
            RepositoryToken = RepositoryTokenDtoBuilder.ToModel(dto.RepositoryToken),
            ProjectPath = dto.ProjectPath
        };
    }

    /// <summary>
    /// A response carries only the generated documentation file path and its last-updated value,
    /// both copied unchanged.
    /// </summary>
    public static MorphGenerateDocumentationResponseDto ToDto(MorphGenerateDocumentationResponse model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new MorphGenerateDocumentationResponseDto()
        {
            DocLastUpdated = model.DocLastUpdated,
            DocumentationFilePath = model.DocumentationFilePath,
        };
    }

    /// <summary>
    /// Reverse of the response ToDto, so a response taken through both methods keeps the same two
    /// values.
    /// </summary>
    public static MorphGenerateDocumentationResponse ToModel(MorphGenerateDocumentationResponseDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        return new MorphGenerateDocumentationResponse
        {
            DocumentationFilePath = dto.DocumentationFilePath,
            DocLastUpdated = dto.DocLastUpdated
        };
    }
}
