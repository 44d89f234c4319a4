namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphUserDto
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string UserPrincipalName { get; set; }
}
