/*
 * Converts V6 shared-connector wire DTOs to SDK models and SDK request models back to DTOs.
 * Inbound, ToResponseModel maps the list response and passes each item to ToConnectorModel, which
 * uses ToEditorPolicyModel for the nested policy. Missing text fields become empty strings.
 * Outbound, the create, update and delete requests are copied field by field into their DTOs. The
 * methods keep no state and do not depend on each other's call order.
 */
using System;
using System.Linq;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

/// <summary>
/// Maps V6 DTOs to SDK models with minimal derived fields.
/// </summary>
internal static class SharedConnectorV6Mapper
{
    /// <summary>
    /// Maps list response.
    /// </summary>
    public static SharedConnectorsGetListV6Response ToResponseModel(SharedConnectorsGetListV6ResponseDto dto)
    {
        // A null Values gives an empty Items list. A null element inside Values reaches
        // ToConnectorModel, which throws ArgumentNullException.
        return new SharedConnectorsGetListV6Response
        {
            Items = dto.Values?.Select(ToConnectorModel).ToList() ?? new(),
            IsWritePasswordRequired = dto.IsWritePasswordRequired,
            UserEffectivePermissions = dto.UserEffectivePermissions ?? new()
        };
    }

    /// <summary>
    /// Maps one V6 connector item.
    /// </summary>
    public static SharedConnectorV6 ToConnectorModel(SharedConnectorV6Dto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        // A null or empty LastUpdated becomes DateTime.MinValue. Any other text goes to
        // DateTime.Parse, which uses the current culture and throws FormatException on text it
        // cannot read. ConnectorData has no new, so its properties are set on the instance
        // SharedConnector already holds. A missing DTO ConnectorData gives empty strings and
        // ProjectVersion 0.
        return new SharedConnectorV6
        {
            SharedConnector = new()
            {
                Id = dto.Id,
                UserName = dto.UserName,
                LastUpdated = string.IsNullOrEmpty(dto.LastUpdated)
                    ? DateTime.MinValue
                    : DateTime.Parse(dto.LastUpdated),
                ConnectorData =
                {
                    Class = dto.ConnectorData?.Class ?? string.Empty,
                    Name = dto.ConnectorData?.Name ?? string.Empty,
                    XmlValue = dto.ConnectorData?.XmlValue ?? string.Empty,
                    ProjectVersion = dto.ConnectorData?.ProjectVersion ?? 0
                }
            },
            EditorPolicy = ToEditorPolicyModel(dto.EditorPolicy)
        };
    }

    /// <summary>
    /// Maps editor policy DTO to SDK model.
    /// </summary>
    public static ConnectorEditorPolicy? ToEditorPolicyModel(ConnectorEditorPolicyDto? dto)
    {
        // A missing policy stays null rather than becoming a policy with default values.
        if (dto == null)
            return null;

        // Only the three string fields get empty-string defaults. The UI profile key and both save
        // tokens are copied as they are, so they may be null.
        return new ConnectorEditorPolicy
        {
            CredentialScope = dto.CredentialScope ?? string.Empty,
            CapsuleStatus = dto.CapsuleStatus ?? string.Empty,
            EditorMode = dto.EditorMode ?? string.Empty,
            CanEditBase = dto.CanEditBase,
            CanAuthorizePerSpace = dto.CanAuthorizePerSpace,
            CanAuthorizePerUser = dto.CanAuthorizePerUser,
            CapsuleUiProfileKey = dto.CapsuleUiProfileKey,
            SharedSaveToken = dto.SharedSaveToken,
            CapsuleSaveToken = dto.CapsuleSaveToken
        };
    }

    /// <summary>
    /// Maps update request SDK model.
    /// </summary>
    public static SharedConnectorUpdateRequestV6Dto ToUpdateRequestDto(SharedConnectorUpdateRequestV6 request)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        // Both save tokens are sent with the update.
        return new SharedConnectorUpdateRequestV6Dto
        {
            ConnectorData =
            {
                Class = request.ConnectorData.Class,
                Name = request.ConnectorData.Name,
                XmlValue = request.ConnectorData.XmlValue,
                ProjectVersion = request.ConnectorData.ProjectVersion
            },
            SharedSaveToken = request.SharedSaveToken,
            CapsuleSaveToken = request.CapsuleSaveToken,
            WritePasswordHash = request.WritePasswordHash
        };
    }

    /// <summary>
    /// Maps create request SDK model.
    /// </summary>
    public static SharedConnectorCreateRequestV6Dto ToCreateRequestDto(SharedConnectorCreateRequestV6 request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        // Unlike update, create sends the Id but no save tokens.
        return new SharedConnectorCreateRequestV6Dto
        {
            Id = request.Id,
            ConnectorData =
            {
                Class = request.ConnectorData.Class,
                Name = request.ConnectorData.Name,
                XmlValue = request.ConnectorData.XmlValue,
                ProjectVersion = request.ConnectorData.ProjectVersion
            },
            WritePasswordHash = request.WritePasswordHash
        };
    }

    /// <summary>
    /// Maps delete request SDK model.
    /// </summary>
    public static SharedConnectorDeleteRequestV6Dto ToDeleteRequestDto(SharedConnectorDeleteRequestV6 request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        // Delete carries only the shared save token and the password hash.
        return new SharedConnectorDeleteRequestV6Dto
        {
            SharedSaveToken = request.SharedSaveToken,
            WritePasswordHash = request.WritePasswordHash
        };
    }
}
