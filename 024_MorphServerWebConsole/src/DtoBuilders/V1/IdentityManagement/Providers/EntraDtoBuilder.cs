/*
 * Converts Entra provider credentials to and from web console DTOs. The two ToModel overloads each
 * build a new EntraCredentials: one fills every editable field from an upsert request under a
 * given id, the other makes a new id and sets only the name and redirect target. ToDto and
 * AsUpsertDto read an EntraIdP's Credentials back out.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;

public static class EntraDtoBuilder
{
  public static EntraCredentials ToModel(IdPId id, UpsertEntraSettingsDto dto)
  {
    var entraCredentials = new EntraCredentials(id);
    entraCredentials.Name = dto.Name.Trim();
    entraCredentials.IsEnabled = dto.IsEnabled;
    // A non-null TenantId must be a GUID string, or Guid.Parse throws FormatException; null means
    // no tenant.
    entraCredentials.TenantId = dto.TenantId != null ? Guid.Parse(dto.TenantId) : null;
    entraCredentials.ClientId = dto.ClientId;
    entraCredentials.ClientSecret = dto.ClientSecret;
    entraCredentials.RedirectHost = dto.RedirectHost;
    // A given port becomes Some through the FSharpOption cast; a missing port becomes null, which
    // F# treats as None.
    entraCredentials.RedirectPort = dto.RedirectPort.HasValue ? (FSharpOption<int>)dto.RedirectPort.Value : null;
    entraCredentials.RedirectUseSSL = dto.RedirectUseSSL;
    return entraCredentials;
  }

  public static EntraCredentials ToModel(AddIdPDto dto, IServerSettings settings)
  {
    var entraCredentials = new EntraCredentials(IdPId.GenerateNew());
    entraCredentials.Name = dto.Name.Trim();
    // With no ServerNameSetting, host and port both end up null (None), while SSL is turned on
    // either way.
    entraCredentials.RedirectHost = settings.ServerNameSetting?.ServerHost.AsNullableString();
    entraCredentials.RedirectPort = settings.ServerNameSetting?.ServerPort;
    entraCredentials.RedirectUseSSL = true;
    return entraCredentials;
  }

  public static EntraSettingsDto ToDto(EntraIdP idP, int activeSessionsCount)
  {
    var model = idP.Credentials;
    // TenantId is written in D format (hyphenated 32 digits), which Guid.Parse in ToModel reads
    // back; the secret appears only as its mask, and the callback path is a fixed string.
    return new EntraSettingsDto
    {
      Id = model.IdPId.AsString(),
      Name = model.Name,
      IsEnabled = model.IsEnabled,
      TenantId = model.TenantId != null ? $"{model.TenantId:D}" : null,
      ClientId = model.ClientId,
      ClientSecretMask = model.ClientSecretMask,
      RedirectHost = model.RedirectHost,
      RedirectPort = model.RedirectPort.AsNullable(),
      RedirectRelativeUrl = "/externalauth/callback",
      RedirectUseSSL = model.RedirectUseSSL,
      LastUsedAtUtc = idP.LastResult.LastAuthenticatedAt.AsNullable(),
      LastError = idP.LastResult.LastError.AsNullableString(),
      ActiveSessionsCount = activeSessionsCount
    };
  }

  /// <summary>
  /// Unlike ToDto, this carries the stored ClientSecret and omits the id, callback path and usage
  /// data.
  /// </summary>
  public static UpsertEntraSettingsDto AsUpsertDto(this EntraIdP idP)
  {
    var model = idP.Credentials;
    return new UpsertEntraSettingsDto
    {
      Name = model.Name,
      IsEnabled = model.IsEnabled,
      TenantId = model.TenantId != null ? $"{model.TenantId:D}" : null,
      ClientId = model.ClientId,
      ClientSecret = model.ClientSecret,
      RedirectHost = model.RedirectHost,
      RedirectPort = model.RedirectPort.AsNullable(),
      RedirectUseSSL = model.RedirectUseSSL
    };
  }
}
