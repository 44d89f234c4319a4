using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.WebHooks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The state of each feature of one space at one moment, as the space, catalog and dashboard views show it: the
    /// API server, the data catalog, the tasks, the web automation (with its gateway environment) and the SFTP server.
    /// </summary>
    public sealed class AggregatedSpaceFeaturesState
    {
        public AggregatedSpaceFeaturesState(
            SpaceFeatureState<object> apiServer,
            SpaceFeatureState<Catalog.CatalogRepository> catalog,
            SpaceFeatureState<ComposedServerTaskFeature> tasks,
            SpaceFeatureState<IWebAutomationFeature> webAutomation,
            WebAutomationEnvironment webAutomationEnvironment,
            SpaceFeatureState<ISftpServerFeature> sftpServer)
        {
            ApiServer = apiServer;
            Catalog = catalog;
            Tasks = tasks;
            WebAutomation = webAutomation;
            WebAutomationEnvironment = webAutomationEnvironment;
            SftpServer = sftpServer;
        }

        public SpaceFeatureState<object> ApiServer { get; }

        public SpaceFeatureState<Catalog.CatalogRepository> Catalog { get; }

        public SpaceFeatureState<ComposedServerTaskFeature> Tasks { get; }

        public SpaceFeatureState<IWebAutomationFeature> WebAutomation { get; }

        public WebAutomationEnvironment WebAutomationEnvironment { get; }

        public SpaceFeatureState<ISftpServerFeature> SftpServer { get; }
    }
}
