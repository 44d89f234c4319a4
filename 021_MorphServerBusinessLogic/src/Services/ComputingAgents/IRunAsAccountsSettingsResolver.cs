/*
 * A settings resolver that adds one read-only collection of external run-as account
 * configurations.
 */
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IRunAsAccountsSettingsResolver : IBaseSettingResolver
{
    ExternalRunAsAccountSettingsCollection RunAsAccountsConfigurations { get; }
}
