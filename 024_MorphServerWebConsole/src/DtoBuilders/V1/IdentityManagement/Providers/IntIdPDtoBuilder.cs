/*
 * Maps internal provider settings between the upsert request, the settings model and the display
 * DTO. The request's three nested groups (admin lock, generic user lock, password history) are
 * flattened into model fields by ToModel, and ToDto and AsUpsertDto regroup the Credentials fields
 * into the same three nested objects.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.Providers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Providers;

public static class IntIdPDtoBuilder
{
  /// <summary>
  /// Reads all three nested request objects, so each must be non-null; name and id are not taken
  /// from the request.
  /// </summary>
  public static IntIdPSettings ToModel(UpsertIntIdPSettingsDto dto)
  {
    return new IntIdPSettings()
    {
      IsEnabled = dto.IsEnabled,
      IsAdminLockApplicable = dto.AdminAccountLock.IsApplicable,
      AdminLockThreshold = dto.AdminAccountLock.Threshold,
      IsGenericUserLockApplicable = dto.GenericUserAccountLock.IsApplicable,
      GenericUserLockThreshold = dto.GenericUserAccountLock.Threshold,
      ShouldPasswordHistoryBeChecked = dto.PasswordHistory.ShouldBeChecked,
      PasswordHistoryCheckDepth = dto.PasswordHistory.CheckDepth
    };
  }

  /// <summary>
  /// Adds identity, usage and session data on top of the nested groups that AsUpsertDto also
  /// builds.
  /// </summary>
  public static IntIdPSettingsDto ToDto(IntIdP idP, int activeSessionsCount)
  {
    var model = idP.Credentials;
    return new IntIdPSettingsDto
    {
      Id = model.IdPId.AsString(),
      Name = model.Name,
      IsEnabled = model.IsEnabled,
      LastUsedAtUtc = idP.LastResult.LastAuthenticatedAt.AsNullable(),
      LastError = idP.LastResult.LastError.AsNullableString(),
      ActiveSessionsCount = activeSessionsCount,
      AdminAccountLock = new AccountLockParametersDto
      {
        IsApplicable = model.IsAdminLockApplicable,
        Threshold = model.AdminLockThreshold
      },
      GenericUserAccountLock = new AccountLockParametersDto
      {
        IsApplicable = model.IsGenericUserLockApplicable,
        Threshold = model.GenericUserLockThreshold
      },
      PasswordHistory = new PasswordHistoryParametersDto
      {
        ShouldBeChecked = model.ShouldPasswordHistoryBeChecked,
        CheckDepth = model.PasswordHistoryCheckDepth
      }
    };
  }

  /// <summary>
  /// Holds only the editable fields, mirroring what ToModel reads, so loading then saving keeps
  /// every setting.
  /// </summary>
  public static UpsertIntIdPSettingsDto AsUpsertDto(IntIdP idP)
  {
    var model = idP.Credentials;
    return new UpsertIntIdPSettingsDto
    {
      IsEnabled = model.IsEnabled,
      AdminAccountLock = new AccountLockParametersDto
      {
        IsApplicable = model.IsAdminLockApplicable,
        Threshold = model.AdminLockThreshold
      },
      GenericUserAccountLock = new AccountLockParametersDto
      {
        IsApplicable = model.IsGenericUserLockApplicable,
        Threshold = model.GenericUserLockThreshold
      },
      PasswordHistory = new PasswordHistoryParametersDto
      {
        ShouldBeChecked = model.ShouldPasswordHistoryBeChecked,
        CheckDepth = model.PasswordHistoryCheckDepth
      }
    };
  }
}
