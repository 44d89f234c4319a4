namespace Morph.Server.FSLogic.Models;

using Morph.Server.FSLogic.Models.ServerSettings;

/// <summary>
/// The name a worker's credentials stand for where the worker is named (the drive mappings of its account).
/// </summary>
public static class RunAsAccountCredentialsExtensions
{
    public static string AsDefaultRunAsAccountName(this RunAsAccountCredentials credentials) =>
        ((RunAsAccountCredentials.WindowsAccountCredentials)credentials).Item.UserAccount;
}
