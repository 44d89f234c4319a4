namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphGroupDto
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}
