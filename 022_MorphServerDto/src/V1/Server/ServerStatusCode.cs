namespace Morph.Server.Dto.V1.Server;

public enum ServerStatusCode
{
    Started,
    Stopping,
    Error
}
