/*
 * The two operations that can be requested on the service: start and stop.
 */
namespace Morph.Server.Monitor.Services
{
    internal enum ServiceOperationKind
    {
        Start,
        Stop
    }
}
