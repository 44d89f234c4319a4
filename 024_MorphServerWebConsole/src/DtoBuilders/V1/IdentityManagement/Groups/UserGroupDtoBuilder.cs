using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.Groups;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Groups;

/// <summary>
/// Builds user groups DTO from the corresponding entities. 
/// </summary>
public static class UserGroupDtoBuilder
{
  /// <summary>
  /// Builds user group DTO from the user group entity. 
  /// </summary>
  public static UserGroupDto ToDto(UserGroupEntity groupEntity, IIdPDefinitionResolver idPDefinitionResolver)
  {
    if (groupEntity is null)
    {
      throw new ArgumentNullException(nameof(groupEntity));
    }

    if (idPDefinitionResolver is null)
    {
      throw new ArgumentNullException(nameof(idPDefinitionResolver));
    }

    var (userGroupState, isSignatureValid) = UserGroupStateDtoBuilder.ToDto(groupEntity.State);

    return new UserGroupDto()
    {
      GroupId = groupEntity.UserGroupId.AsString(),
      IdPDefinition = IdPDefinitionDtoBuilder.ToDto(idPDefinitionResolver.GetDefinitionOrFallbackValue(groupEntity.IdPId)),
      IsSignatureValid = isSignatureValid,
      UserGroupState = userGroupState,
      Notes = groupEntity.Notes.NoneAsEmptyString(),
      DisplayName = groupEntity.DisplayName
    };
  }

  /// <summary>
  /// Builds a DTO from the user group entity. It is normally there for loading the group for update. 
  /// </summary>
  public static UserGroupUpdateRequestDto ToUpdateDto(UserGroupEntity userGroupEntity)
  {
    if (userGroupEntity is null)
    {
      throw new ArgumentNullException(nameof(userGroupEntity));
    }

    return new UserGroupUpdateRequestDto()
    {
      Notes = userGroupEntity.Notes.NoneAsEmptyString(),
    };
  }

  /// <summary>
  /// Converts DTO to the user group content data, for example to obtain signature for the content data for POST update. 
  /// </summary>
  public static FSLogic.Models.UserGroupContent ToContentData(UserGroupUpdateRequestDto dto)
  {
    if (dto is null)
    {
      throw new ArgumentNullException(nameof(dto));
    }

    // Notes are trimmed before they form the content data, so the signature covers the trimmed
    // text.
    return new FSLogic.Models.UserGroupContent(dto.Notes.SomeTrimmed());
  }
}
