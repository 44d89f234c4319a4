namespace Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

/// <summary>
/// What an agent answers when a licence key is installed: whether the key is valid, and the
/// licensing message.
/// </summary>
public class InstallLicenseResult
{
    public bool IsValid { get; set; }

    public string Message { get; set; }
}
