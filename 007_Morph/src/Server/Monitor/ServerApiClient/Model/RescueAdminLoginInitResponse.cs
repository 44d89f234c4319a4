/*
 * Caller-side result, filled from the Sr field of the DTO.
 */
namespace Morph.Server.Monitor.ServerApiClient.Model;

internal class RescueAdminLoginInitResponse
{
    public string Sr { get; set; }
}
