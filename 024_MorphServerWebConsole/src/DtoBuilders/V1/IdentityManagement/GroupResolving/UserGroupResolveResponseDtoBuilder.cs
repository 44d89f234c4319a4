/*
 * Builds the response to a group resolve request in one of two forms: a user group entity held
 * here, or a group from an external identity provider. Each method sets just one of
 * ResolvedUserGroup and ResolvedExtIdentity.
 */
using System;
using Morph.Server.Dto.V1.IdentityManagement;
using Morph.Server.Dto.V1.IdentityManagement.GroupsResolve;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.GroupResolving;

public class UserGroupResolveResponseDtoBuilder
{
  /// <summary>
  /// Only the instance method uses this resolver. The static method takes the provider definition
  /// from the external group itself.
  /// </summary>
  private readonly IIdPDefinitionResolver _idPDefinitionResolver;

  public UserGroupResolveResponseDtoBuilder(
    IIdPDefinitionResolver idPDefinitionResolver)
  {
    this._idPDefinitionResolver = idPDefinitionResolver;
  }

  public UserGroupResolveResponseDto ResolvedUserGroup(
    UserGroupEntity userGroupEntity)
  {
    if (userGroupEntity == null)
      throw new ArgumentNullException(nameof (userGroupEntity));
    // The provider definition is looked up by the group's IdPId through the resolver given to the
    // constructor.
    var definitionOrFallbackValue = this._idPDefinitionResolver.GetDefinitionOrFallbackValue(userGroupEntity.IdPId);
    return new UserGroupResolveResponseDto()
    {
      ResolvedUserGroup = new ResolvedUserGroupDto()
      {
        IdPDefinition = IdPDefinitionDtoBuilder.ToDto(definitionOrFallbackValue),
        DisplayName = userGroupEntity.DisplayName,
        GroupId = userGroupEntity.UserGroupId.AsString()
      }
    };
  }

  /// <summary>
  /// Static because the external group already carries its provider definition, so no resolver is
  /// needed.
  /// </summary>
  public static UserGroupResolveResponseDto ResolvedExtIdentity(
    FSLogic.Models.IdPExtGroup idPExtGroup)
  {
    if (idPExtGroup == null)
      throw new ArgumentNullException(nameof (idPExtGroup));
    return new UserGroupResolveResponseDto()
    {
      ResolvedExtIdentity = new ResolvedExtIdentityDto()
      {
        FullyQualifiedName = idPExtGroup.FullyQualifiedName,
        IdPDefinition = IdPDefinitionDtoBuilder.ToDto(idPExtGroup.IdPDefinition)
      }
    };
  }
}
