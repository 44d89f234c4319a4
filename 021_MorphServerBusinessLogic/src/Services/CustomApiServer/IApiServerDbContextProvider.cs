using Morph.Server.FSLogic.DbAccess.CustomApiServerDb;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// The provider of custom API contexts (one custom context per space)
    /// </summary>
    public interface IApiServerDbContextProvider
    {
        /// <summary>
        /// Return a custom API server DB context for a specific space
        /// </summary>
        CustomApiServerDbContext GetFor(string spaceName);
    }
}
