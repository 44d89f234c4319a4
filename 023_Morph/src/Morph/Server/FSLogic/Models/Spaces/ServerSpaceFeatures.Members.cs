using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// The configuration of each space app. A new object has every app off (and no folders);
    /// callers set the apps they turn on. Clone copies the references: the configurations are
    /// immutable and are replaced, not changed.
    /// </summary>
    public partial class ServerSpaceFeatures
    {
        public ServerSpaceFeatures()
        {
            _apiServer = new ApiServerFeatureConfiguration(SpaceFeatureToggle.Disabled);
            _dataCatalog = new DataCatalogFeatureConfiguration(SpaceFeatureToggle.Disabled);
            _tasks = new TasksFeatureConfiguration(SpaceFeatureToggle.Disabled);
            _webFiles = new WebFilesFeatureConfiguration(SpaceFeatureToggle.Disabled);
            _sftpServer = new SftpServerFeatureConfiguration(SpaceFeatureToggle.Disabled, FSharpOption<string>.None);
            _webPages = new WebPagesFeatureConfiguration(SpaceFeatureToggle.Disabled, FSharpOption<string>.None);
            _webAutomation = new WebAutomationFeatureConfiguration(SpaceFeatureToggle.Disabled);
            _connectors = new ConnectorsFeatureConfiguration(SpaceFeatureToggle.Disabled);
        }

        public ApiServerFeatureConfiguration ApiServer => _apiServer;

        public DataCatalogFeatureConfiguration DataCatalog => _dataCatalog;

        public TasksFeatureConfiguration Tasks => _tasks;

        public WebFilesFeatureConfiguration WebFiles => _webFiles;

        public SftpServerFeatureConfiguration SftpServer => _sftpServer;

        public WebPagesFeatureConfiguration WebPages => _webPages;

        public WebAutomationFeatureConfiguration WebAutomation => _webAutomation;

        public ConnectorsFeatureConfiguration Connectors => _connectors;

        public void SetApiServer(ApiServerFeatureConfiguration value) => _apiServer = value ?? throw new ArgumentNullException(nameof(value));

        public void SetDataCatalog(DataCatalogFeatureConfiguration value) => _dataCatalog = value ?? throw new ArgumentNullException(nameof(value));

        public void SetTasks(TasksFeatureConfiguration value) => _tasks = value ?? throw new ArgumentNullException(nameof(value));

        public void SetWebFiles(WebFilesFeatureConfiguration value) => _webFiles = value ?? throw new ArgumentNullException(nameof(value));

        public void SetSftpServer(SftpServerFeatureConfiguration value) => _sftpServer = value ?? throw new ArgumentNullException(nameof(value));

        public void SetWebPages(WebPagesFeatureConfiguration value) => _webPages = value ?? throw new ArgumentNullException(nameof(value));

        public void SetWebAutomation(WebAutomationFeatureConfiguration value) => _webAutomation = value ?? throw new ArgumentNullException(nameof(value));

        public void SetConnectors(ConnectorsFeatureConfiguration value) => _connectors = value ?? throw new ArgumentNullException(nameof(value));

        public ServerSpaceFeatures Clone() => (ServerSpaceFeatures)MemberwiseClone();

        object ICloneable.Clone() => Clone();
    }
}
