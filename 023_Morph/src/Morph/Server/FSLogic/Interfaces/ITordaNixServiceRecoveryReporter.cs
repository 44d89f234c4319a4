#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Reports service state changes
/// </summary>
public interface ITordaNixServiceRecoveryReporter
{
    /// <summary>
    /// Should be called when service started
    /// </summary>
    /// <param name="serverVersion"></param>
    void ServiceStarted(string serverVersion);

    /// <summary>
    /// Should be called when service is stopping
    /// </summary>
    /// <param name="serverVersion"></param>
    void ServiceStopped(string serverVersion);
}
