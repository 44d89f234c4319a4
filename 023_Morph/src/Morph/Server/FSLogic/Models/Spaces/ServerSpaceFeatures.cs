/*
 * Groups one configuration object per server-space feature in internal fields, so code in the same
 * assembly can read and set each feature's settings directly.
 */
using System;

namespace Morph.Server.FSLogic.Models.Spaces
{
    [Serializable]
    public partial class ServerSpaceFeatures : ICloneable
    {
        /// <summary>
        /// These fields have no initializer, so each stays null until something assigns it.
        /// </summary>
        internal ApiServerFeatureConfiguration _apiServer;

        internal DataCatalogFeatureConfiguration _dataCatalog;

        internal TasksFeatureConfiguration _tasks;

        internal WebFilesFeatureConfiguration _webFiles;

        internal SftpServerFeatureConfiguration _sftpServer;

        internal WebPagesFeatureConfiguration _webPages;

        internal WebAutomationFeatureConfiguration _webAutomation;

        internal ConnectorsFeatureConfiguration _connectors;
    }
}
