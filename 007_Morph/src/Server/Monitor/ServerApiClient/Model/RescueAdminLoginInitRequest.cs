/*
 * Caller-side request, copied field by field into the wire DTO.
 */
namespace Morph.Server.Monitor.ServerApiClient.Model;

internal class RescueAdminLoginInitRequest
{
    public string RndM { get; set; }
    public string PipeHandle { get; set; }
    public string RequestToken { get; set; }
}
