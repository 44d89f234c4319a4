/*
 * Service states for display, including the transitional Starting and Stopping states and Error.
 */
namespace Morph.Server.Monitor.Services
{
    internal enum ServiceDisplayStatus
    {
        Running,
        NotRunning,
        Starting,
        Stopping,
        Error
    }
}
