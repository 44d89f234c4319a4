/*
 * Groups the Graph sub-clients for users, groups, the signed-in user and applications.
 */
namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphClient
{
    IGraphUsersClient Users { get; }
    IGraphGroupsClient Groups { get; }
    IGraphMeClient Me { get; }
    IGraphApplicationsClient Applications { get; }
}
