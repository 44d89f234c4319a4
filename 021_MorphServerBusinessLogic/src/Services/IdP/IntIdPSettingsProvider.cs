/*
 * Answers lock-threshold, password-history and enabled-state queries for the internal identity
 * provider. On every call it reads them from the IntIdPSettings of the IntIdP registered under
 * WellKnownIdPId.IntIdPId in the providers manager. Nothing is cached, so once the manager holds a
 * provider with changed settings, the next query reflects them.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services.IdP;

public class IntIdPSettingsProvider :
    ILockThresholdsProvider,
    IPasswordHistoryCheckParamsProvider,
    IIntIdPEnabledStateProvider
{
    private IIdPIntegrationProvidersManager iIdPIntegrationProvidersManager;

    public IntIdPSettingsProvider(IIdPIntegrationProvidersManager iIdPIntegrationProvidersManager)
    {
        this.iIdPIntegrationProvidersManager = iIdPIntegrationProvidersManager;
    }
    public int GenericUserLockThreshold()
    {
        return GetSetting(s => s.GenericUserLockThreshold);
    }

    public bool IsGenericUserLockApplicable()
    {
        return GetSetting(s => s.IsGenericUserLockApplicable);
    }

    public int AdminLockThreshold()
    {
        return GetSetting(s => s.AdminLockThreshold);
    }

    public bool IsAdminLockApplicable()
    {
        return GetSetting(s => s.IsAdminLockApplicable);
    }

    public int GetMaxPasswordsPerUser()
    {
        return GetSetting(s => s.GetMaxPasswordsPerUser());
    }

    public bool ShouldPasswordHistoryBeChecked()
    {
        return GetSetting(s => s.ShouldPasswordHistoryBeChecked);
    }

    public bool IsEnabled()
    {
        return GetSetting(s => s.IsEnabled);
    }

    /// <summary>
    /// Looks the provider up by its well-known id. If the provider is absent, or its credentials
    /// are not IntIdPSettings, every query fails with the same generic exception instead of
    /// returning a default.
    /// </summary>
    private T GetSetting<T>(Func<IntIdPSettings, T> propertyGetter)
    {
        var provider = iIdPIntegrationProvidersManager.TryGetFor<IntIdP>(WellKnownIdPId.IntIdPId);

        if (!provider.IsNone() && provider.Value.Credentials is IntIdPSettings settings)
        {
            return propertyGetter(settings);
        }

        throw new Exception("The internal idp provider's settings are incorrect");
    }
}
