using System;
using System.Globalization;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk;

/// <summary>
/// Utility class to convert between license Dtos and Models
/// </summary>
internal static class LicenseMapper
{
    /// <summary>
    /// Converts an <see cref="ObtainLicenseRequest"/> model to a <see cref="ObtainLicenseRequestDto"/> dto.
    /// </summary>
    public static ObtainLicenseRequestDto ToObtainLicenseRequestDto(ObtainLicenseRequest model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new ObtainLicenseRequestDto
        {
            AppName = model.AppName,
            AppVersion = model.AppVersion,
            ClientDateTime = model.ClientDateTime.ToString("s"),
            Signature = model.Signature,
            SupportedTokenVersion = model.SupportedTokenVersion,
            UserName = model.UserName
        };
    }

    /// <summary>
    /// Converts an <see cref="ObtainLicenseResponseDto"/> dto to a <see cref="ObtainLicenseResponse"/> model.
    /// </summary>
    public static ObtainLicenseResponse ToObtainLicenseResponse(ObtainLicenseResponseDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        return new ObtainLicenseResponse
        {
            AssignmentId = dto.AssignmentId,
            EncodedToken = dto.EncodedToken,
            ExpiresAt = DateTime.Parse(dto.expiresAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
        };
    }

    /// <summary>
    /// Converts a <see cref="PreviewLicenseResponseDto"/> dto to a <see cref="PreviewLicenseResponse"/> model.
    /// </summary>
    public static PreviewLicenseResponse ToPreviewLicenseResponse(PreviewLicenseResponseDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));

        var expiresAt = DateTime.Parse(dto.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        // With no pack expiration date, the pack is treated as expiring with the license.
        var packExpiresAt = !string.IsNullOrEmpty(dto.PackExpirationDate) ?
            DateTime.Parse(dto.PackExpirationDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) :
            expiresAt;

        return new PreviewLicenseResponse
        {
            ExpiresAt = expiresAt,
            PackExpirationDate = packExpiresAt,
            LicenseeName = dto.LicenseeName,
            LicenseeEmail = dto.LicenseeEmail,
        };
    }
}
