/*
 * Converts shared connector data between transport DTOs and models in both directions: list and
 * single-connector responses become models, while create, update, delete, password-validation and
 * password-change models become request DTOs. Timestamps cross as strings, parsed on the way in
 * and written in UTC sortable form on the way out, and one helper copies the connector payload
 * fields for outgoing create and update requests.
 */
using System;
using System.Linq;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.FSContracts;

/// <summary>
/// Utility class to convert between shared connector Dtos and Models
/// </summary>
internal static class SharedConnectorMapper
{
    /// <summary>
    /// Only the dto's Values are null-checked: a null list gives null Items rather than an empty
    /// list, and any null entry throws in ToSharedConnector.
    /// </summary>
    public static SharedConnectorsGetListResponse ToSharedConnectorList(SharedConnectorsGetListResponseDto dto)
    {
        return new SharedConnectorsGetListResponse
        {
            Items = dto.Values?.Select(ToSharedConnector).ToList(),
            IsWritePasswordRequired = dto.IsWritePasswordRequired,
            UserEffectivePermissions = dto.UserEffectivePermissions,
        };
    }

    public static SharedConnector ToSharedConnector(SharedConnectorDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        // ConnectorData uses a nested initializer, which sets properties on the instance
        // SharedConnector already holds instead of creating one, so that property must be non-null
        // after construction; LastUpdated is parsed with the current culture's rules.
        return new SharedConnector
        {
            ConnectorData =
            {
                Class = dto.ConnectorData.Class,
                Name = dto.ConnectorData.Name,
                XmlValue = dto.ConnectorData.XmlValue,
                ProjectVersion = dto.ConnectorData.ProjectVersion,
            },
            Id = dto.Id,
            LastUpdated = DateTime.Parse(dto.LastUpdated),
            UserName = dto.UserName,
        };
    }

    /// <summary>
    /// Shared by the create and update mappings; a null ConnectorData on either request throws
    /// here, reporting the parameter name model.
    /// </summary>
    private static SharedConnectorDataDto ToConnectorDataDto(SerializedConnectorData model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new SharedConnectorDataDto
        {
            Class = model.Class,
            Name = model.Name,
            ProjectVersion = model.ProjectVersion,
            XmlValue= model.XmlValue,
        };
    }

    public static SharedConnectorCreateRequestDto ToCreateRequestDto(SharedConnectorCreateRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new SharedConnectorCreateRequestDto
        {
            Id = model.Id,
            ConnectorData = ToConnectorDataDto(model.ConnectorData),
            UserName = model.UserName,
            WritePasswordHash = model.WritePasswordHash,
        };
    }

    public static SharedConnectorUpdateRequestDto ToUpdateRequestDto(SharedConnectorUpdateRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        // ToUniversalTime treats an Unspecified kind as local time; the s format then writes
        // yyyy-MM-ddTHH:mm:ss with no zone marker, so the receiver gets UTC without an offset.
        return new SharedConnectorUpdateRequestDto
        {
            ConnectorData = ToConnectorDataDto(model.ConnectorData),
            LastUpdated = model.LastUpdated.ToUniversalTime().ToString("s"),
            UserName = model.UserName,
            WritePasswordHash = model.WritePasswordHash,
        };
    }

    public static SharedConnectorDeleteRequestDto ToDeleteRequestDto(SharedConnectorDeleteRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new SharedConnectorDeleteRequestDto
        {
            Name = model.Name,
            LastUpdated = model.LastUpdated.ToUniversalTime().ToString("s"),
            WritePasswordHash = model.WritePasswordHash,
        };
    }

    public static SharedConnectorValidatePasswordRequestDto ToValidatePasswordRequestDto(SharedConnectorValidateWritePasswordRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new SharedConnectorValidatePasswordRequestDto
        {
            PasswordHash = model.PasswordHash,
        };
    }

    public static SharedConnectorChangeWritePasswordRequestDto ToChangeWritePasswordRequestDto(SharedConnectorChangeWritePasswordRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        // Match maps a present hash to itself and an absent one to an empty string instead of
        // null.
        return new SharedConnectorChangeWritePasswordRequestDto
        {
            OldPasswordHash = model.OldPasswordHash.Match((c) => c, () => String.Empty),
            NewPasswordHash = model.NewPasswordHash.Match((c) => c, () => String.Empty),
        };
    }
}
