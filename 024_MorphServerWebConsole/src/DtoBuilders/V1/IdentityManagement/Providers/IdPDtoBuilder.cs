/*
 * Dispatches new-provider requests to the builder for their type and flattens any configurable
 * provider integration into the shared summary DTO used for listing providers.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;

public static class IdPDtoBuilder
{
  /// <summary>
  /// Each supported type returns its own credentials class as IIdPCredentials; any other Type value
  /// throws ArgumentOutOfRangeException.
  /// </summary>
  public static IIdPCredentials ToModel(AddIdPDto dto, IServerSettings settings) => dto.Type switch
  {
    Dto.V1.IdentityManagement.IdPTypeDto.ActiveDirectory => ActiveDirectoryDtoBuilder.ToModel(dto),
    Dto.V1.IdentityManagement.IdPTypeDto.Entra => EntraDtoBuilder.ToModel(dto, settings),
    Dto.V1.IdentityManagement.IdPTypeDto.OpenId => OpenIdDtoBuilder.ToModel(dto, settings),
    _ => throw new ArgumentOutOfRangeException(nameof(dto), "Invalid IdP type.")
  };

  public static ConfigurableIdPDto ToDto(IConfigurableIdPIntegration integration)
  {
    return new ConfigurableIdPDto()
    {
      Id = integration.Credentials.IdPId.AsString(),
      Name = integration.Credentials.Name,
      Type = integration.Credentials.Type.ToIdPTypeDto(),
      IsEnabled = integration.Credentials.IsEnabled,
      LastUsedAtUtc = integration.LastResult.LastAuthenticatedAt.AsNullable(),
      LastError = integration.LastResult.LastError.AsNullableString(),
      CanBeDeleted = integration.CanBeDeleted
    };
  }
}
