using Morph.CSContracts.Boards.Issues;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IServerIssuesShimFactory
    {
        IIssuesServiceShim GetIssuesServiceShim();
    }
}
