/*
 * Server status code with an optional message; Version and InstanceRunId start null unless set.
 */
namespace Morph.Server.Dto.V1.Server;

public class ServerStatusDto
{
    public ServerStatusCode StatusCode { get; set; }

    public string? StatusMessage { get; set; }
    
    public string Version { get; set; }
    
    public string InstanceRunId { get; set; }
}
