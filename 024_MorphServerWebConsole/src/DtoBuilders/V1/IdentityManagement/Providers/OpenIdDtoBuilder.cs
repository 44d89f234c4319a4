/*
 * Maps OpenID provider credentials to and from web console DTOs. The private PopulateModel
 * overloads fill a credentials object either from a full upsert request or, for a new provider,
 * from just the name and server settings; the PopulateDto overloads fill the display DTO or the
 * editable request from an integration's Credentials. The public methods each create the target
 * object and call the matching Populate method.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.Dto.V1.IdentityManagement.Providers;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using System;
using Util = Morph.CSContracts.Util.EnumUtil;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;

internal static class OpenIdDtoBuilder
{
  private static void PopulateModel(OpenIdCredentials model, UpsertOpenIdSettingsDto dto)
  {
    model.Name = dto.Name.Trim();
    model.IsEnabled = dto.IsEnabled;
    // Null or empty leaves no authority; any other string must be an absolute URI, or the Uri
    // constructor throws UriFormatException.
    model.AuthorityUrl = string.IsNullOrEmpty(dto.AuthorityUrl) ? null : new Uri(dto.AuthorityUrl);
    // Enum values arrive as names; a default value is passed as the second argument to
    // Util.GetEnumFromName.
    model.GraphType = Util.GetEnumFromName(dto.GraphType, OpenIdGraphType.NativeSharePoint);
    model.PkceMethod = Util.GetEnumFromName(dto.PkceMethod, PkceMethod.S256);
    model.ClientId = dto.ClientId;
    model.ClientSecret = dto.ClientSecret;
    model.RedirectHost = dto.RedirectHost;
    // A given port becomes Some through the cast; a missing one becomes null, F#'s None.
    model.RedirectPort = dto.RedirectPort.HasValue ? (FSharpOption<int>)dto.RedirectPort.Value : null;
    model.RedirectUseSSL = dto.RedirectUseSSL;
  }

  /// <summary>
  /// Only name and redirect target are set here; host and port become None when the server has no
  /// ServerNameSetting.
  /// </summary>
  private static void PopulateModel(OpenIdCredentials model, AddIdPDto dto, IServerSettings settings)
  {
    model.Name = dto.Name.Trim();
    model.RedirectHost = settings.ServerNameSetting?.ServerHost.AsNullableString();
    model.RedirectPort = settings.ServerNameSetting?.ServerPort;
    model.RedirectUseSSL = true;
  }

  private static void PopulateDto(OpenIdSettingsDto dto, IOpenIdIdPIntegration idP, int activeSessionsCount)
  {
    var model = idP.Credentials;
    dto.Id = model.IdPId.AsString();
    dto.Name = model.Name;
    dto.IsEnabled = model.IsEnabled;
    // The URL is written with Uri.ToString, so it can differ from what was entered, for instance a
    // bare host gains a trailing slash.
    dto.AuthorityUrl = model.AuthorityUrl == null ? null : $"{model.AuthorityUrl}";
    dto.GraphType = $"{model.GraphType}";
    dto.PkceMethod = $"{model.PkceMethod}";
    dto.ClientId = model.ClientId;
    // Only the masked secret is exposed here; the callback path is a fixed string, not a stored
    // value.
    dto.ClientSecretMask = model.ClientSecretMask;
    dto.RedirectHost = model.RedirectHost;
    dto.RedirectPort = model.RedirectPort.AsNullable();
    dto.RedirectRelativeUrl = "/externalauth/callback";
    dto.RedirectUseSSL = model.RedirectUseSSL;
    dto.LastUsedAtUtc = idP.LastResult.LastAuthenticatedAt.AsNullable();
    dto.LastError = idP.LastResult.LastError.AsNullableString();
    dto.ActiveSessionsCount = activeSessionsCount;
  }

  /// <summary>
  /// Writes the enums as their names, the form PopulateModel reads back, and carries the real
  /// ClientSecret rather than its mask.
  /// </summary>
  private static void PopulateDto(UpsertOpenIdSettingsDto dto, IOpenIdIdPIntegration idP)
  {
    var model = idP.Credentials;
    dto.Name = model.Name;
    dto.IsEnabled = model.IsEnabled;
    dto.AuthorityUrl = model.AuthorityUrl == null ? null : $"{model.AuthorityUrl}";
    dto.GraphType = $"{model.GraphType}";
    dto.PkceMethod = $"{model.PkceMethod}";
    dto.ClientId = model.ClientId;
    dto.ClientSecret = model.ClientSecret;
    dto.RedirectHost = model.RedirectHost;
    dto.RedirectPort = model.RedirectPort.AsNullable();
    dto.RedirectUseSSL = model.RedirectUseSSL;
  }

  public static OpenIdCredentials ToModel(IdPId id, UpsertOpenIdSettingsDto dto)
  {
    var model = new OpenIdCredentials(id);
    PopulateModel(model, dto);
    return model;
  }

  public static OpenIdCredentials ToModel(AddIdPDto dto, IServerSettings settings)
  {
    var model = new OpenIdCredentials(IdPId.GenerateNew());
    PopulateModel(model, dto, settings);
    return model;
  }

  public static OpenIdSettingsDto ToDto(IOpenIdIdPIntegration idP, int activeSessionsCount)
  {
    var dto = new OpenIdSettingsDto();
    PopulateDto(dto, idP, activeSessionsCount);
    return dto;
  }

  /// <summary>
  /// OpenIdIdP is accepted through its IOpenIdIdPIntegration interface by PopulateDto.
  /// </summary>
  public static UpsertOpenIdSettingsDto AsUpsertDto(this OpenIdIdP idP)
  {
    var dto = new UpsertOpenIdSettingsDto();
    PopulateDto(dto, idP);
    return dto;
  }
}
