namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphApplicationDto
{
    public GraphApplicationWebDto Web { get; set; }
}

public class GraphApplicationWebDto
{
    public string[] RedirectUris { get; set; }
}
