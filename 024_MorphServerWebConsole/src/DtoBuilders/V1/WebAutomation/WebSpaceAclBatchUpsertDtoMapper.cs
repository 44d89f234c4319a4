/*
 * Maps a batch upsert request into a BatchUpsertWebSpaceAclEmail command, and maps the command's
 * result back into a response DTO. The role is converted through WebSpaceAclRoleDtoMapper.ToModel,
 * which throws for unknown roles. The response carries the succeeded and duplicates-skipped values
 * plus one error DTO per invalid email.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAclBatchUpsertDtoMapper
{
    #region Native map - DTO to model

    /// <summary>
    /// The request's Email is passed through unvalidated. Only the role is converted, and an
    /// unsupported role throws NotSupportedException before any command is built.
    /// </summary>
    public static BatchUpsertWebSpaceAclEmail ToCommand(string spaceName, WebSpaceAclBatchUpsertRequestDto requestDto)
    {
        if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
        if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));

        var data = new BatchAddWebSpaceAclEmailData(
            requestDto.Email,
            WebSpaceAclRoleDtoMapper.ToModel(requestDto.Role)
        );
        
        return new BatchUpsertWebSpaceAclEmail(spaceName, data);
    }
    
    #endregion

    #region Native map - model to DTO

    /// <summary>
    /// Map model to DTO.
    /// </summary>
    public static WebSpaceAclBatchUpsertResultDto ToResponseDto(BatchUpsertWebSpaceAclEmailResult result)
    {
        if (result is null) throw new ArgumentNullException(nameof(result));
        
        // ToArray converts every validation error immediately, so a null entry in validationErrors
        // throws here.
        var dto = new WebSpaceAclBatchUpsertResultDto
        {
            Succeeded = result.succeeded,
            DuplicatesSkipped = result.duplicatesSkipped,
            ValidationErrors = result.validationErrors.Select(ToValidationError).ToArray()
        };

        return dto;
    }
    
    #endregion
    
    #region Native map - model to DTO (validation error)

    /// <summary>
    /// Map model to DTO (validation error).
    /// </summary>
    private static UpdateManyWebSpaceAclErrorDto ToValidationError(BatchUpsertWebSpaceAclEmailError error)
    {
        if (error is null) throw new ArgumentNullException(nameof(error));
        
        var dto = new UpdateManyWebSpaceAclErrorDto
        {
            Email = error.email,
            Messages = error.messages
        };

        return dto;
    }
    
    #endregion
}
