/*
 * Converts a stored API server credential into its list-item DTO, exposing only the key prefix of
 * the credential data and turning the optional notes and last-use time into nullable fields.
 */
using System;
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.Credentials;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiCredentialsItemDtoBuilder
{
  public static ApiCredentialItemDto ToDto(
    ApiServerCredential model)
  {
    if (model == null)
      throw new ArgumentNullException(nameof (model));
    // ValidUntil is always set to an empty DateTime? here, whatever the model holds.
    return new ApiCredentialItemDto()
    {
      Id = model.Id.AsString(),
      Name = model.Name,
      KeyPrefix = model.CredentialData.KeyPrefix,
      Notes = model.Notes.AsNullableString(),
      CreatedOn = model.Creator.TimeStamp,
      LastUsed = model.MutableData.LastUsed.AsNullable(),
      ValidUntil = new DateTime?()
    };
  }
}
