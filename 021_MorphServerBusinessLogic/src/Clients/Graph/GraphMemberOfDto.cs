namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphMemberOfDto
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}
