using System.Threading.Tasks;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Listens for gateway initiator signals
/// </summary>
public interface IGatewaySignalListener
{
    /// <summary>
    /// Starts listening for gateway signals.
    /// </summary>
    Task StartAsync();
    /// <summary>
    /// Stops listening; StartAsync may be called again after this.
    /// </summary>
    Task StopAsync();
    #region shutdown
    /// <summary>
    /// Final shutdown of the listener when the service stops.
    /// </summary>
    Task ShutdownAsync();
    #endregion

}
