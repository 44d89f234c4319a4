using System;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Boards.Issues;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Gives the issues service shim registered in the container, as the catalog and shared memory
    /// shim factories do for theirs.
    /// </summary>
    public class ServerIssuesShimFactory : IServerIssuesShimFactory
    {
        private readonly IServiceProvider _provider;

        public ServerIssuesShimFactory(IServiceProvider provider)
        {
            _provider = provider;
        }

        public IIssuesServiceShim GetIssuesServiceShim()
        {
            return _provider.GetRequiredService<IIssuesServiceShim>();
        }
    }
}
