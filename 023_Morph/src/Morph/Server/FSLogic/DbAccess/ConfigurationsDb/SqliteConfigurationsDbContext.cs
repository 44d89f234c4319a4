using System.Data;
using System.Data.SQLite;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The configurations store of the server (config/configurations.db under the system folder): each
    /// scope gets a data context of its own over the file, with the repositories on it, all sharing one
    /// lock (the web spaces signed with the gateway local entities key). The web tasks repository is not set: see
    /// <see cref="CreateScope"/>.
    /// </summary>
    public sealed class SqliteConfigurationsDbContext : IConfigurationsDbContext
    {
        private readonly string sqlFilePath;
        private readonly IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        private readonly ISyncReadWriteLock @lock = new SyncReadWriteLock();

        public SqliteConfigurationsDbContext(string sqlFilePath, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration)
        {
            this.sqlFilePath = sqlFilePath;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
        }

        /// <summary>Creates the tables that the file does not hold yet.</summary>
        public void Init() => ConfigurationsDbSchema.Create(this.sqlFilePath);

        public IDbConnection CreateConnection() => new SQLiteConnection("Data Source=" + this.sqlFilePath);

        /// <summary>
        /// The web tasks repository stays unset: how a web task row keeps its settings (webTaskConfigurationXml:
        /// the visibility, parameter bindings and success behaviour unions) and its project (projectMeta) has no
        /// reader or writer in the tree.
        /// </summary>
        public IConfigurationsDbScope CreateScope()
        {
            var context = new ConfigurationsDataContextResolver(this.sqlFilePath).GetDataContext();
            return new ConfigurationsDbScope
            {
                @lock = this.@lock,
                context = context,
                storageVersions = new ConfigurationsStorageVersionsRepository(this.@lock, context),
                webhookBindings = new WebhookEndpointBindingsRepository(this.@lock, context),
                webSpaces = new WebSpacesRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                dynamicLicenses = new DynamicLicenseAssignmentsRepository { @lock = this.@lock, context = context },
                advancedSpaceLicenses = new DynamicAdvancedSpaceLicenseAssignmentsRepository(this.@lock, context),
            };
        }
    }
}
