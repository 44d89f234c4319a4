/*
 * Reads and updates the per-space API server environment settings, which are stored as an XML
 * document in a database entity. Each call opens its own scope for the space name, calls the
 * environments data service, commits, and parses the stored XML into settings.
 */
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.DataServiceRequests;
using Morph.Server.FSLogic.Models.CustomApiServer.DbEntities;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using System.Threading.Tasks;
using static Morph.FSContracts.OptionExt;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiEnvironmentsConfigurationsAccessLayer : IApiEnvironmentsConfigurationsAccessLayer
    {
        private readonly IApiServerDbContextProvider _dbContextProvider;

        public ApiEnvironmentsConfigurationsAccessLayer(IApiServerDbContextProvider dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }        

        /// <summary>
        /// Used by both methods, so read and update results are parsed from the stored XML in the
        /// same way.
        /// </summary>
        private static ApiServerEnvironmentSettings Transform(EnvironmentEntity entity)
        {
            return ApiServerEnvironmentSettings.FromDocument(entity.ConfigurationXml);
        }

        /// <summary>
        /// Allows to read the configuration for the api server environment
        /// </summary>
        public async Task<FSharpOption<ApiServerEnvironmentSettings>> GetAsync(IServerSpace space)
        {
            using ICustomApiServerDbScope scope = _dbContextProvider.GetFor(space.Name).CreateScope();
            // Returns None when the space has no environment row. OptionMap then keeps None and no
            // XML is parsed.
            FSharpOption<EnvironmentEntity> entity = scope.EnvironmentsDataService.Get();
            // The scope is committed before the entity is mapped. The using declaration disposes
            // the scope when the method ends.
            await scope.CommitAsync();

            return entity.OptionMap(Transform);
        }

        /// <summary>
        /// Allows to update the configuration for the api server environment
        /// </summary>
        public async Task<ApiServerEnvironmentSettings> UpdateAsync(IServerSpace space, UpdateEnvironmentRequest req)
        {
            using ICustomApiServerDbScope scope = _dbContextProvider.GetFor(space.Name).CreateScope();

            // The settings are serialized back to XML, and the caller's RowVersion is passed along
            // with them to the data service.
            var dataReq = new UpdateEnvironmentDataRequest(req.Settings.ToDocument(), req.RowVersion);
            var entity = scope.EnvironmentsDataService.Update(dataReq);

            await scope.CommitAsync();

            // The returned settings are parsed from the entity that Update returned, not from the
            // request.
            return Transform(entity);
        }
    }
}
