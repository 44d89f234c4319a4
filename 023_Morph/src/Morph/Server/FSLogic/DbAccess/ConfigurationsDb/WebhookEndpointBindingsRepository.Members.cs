using System.Data.SQLite;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    public partial class WebhookEndpointBindingsRepository
    {
        /// <summary>
        /// The table of the bindings in the configurations store, in its plainest form from the columns the
        /// repository reads and writes (one row per tenant and endpoint).
        /// </summary>
        public const string Table =
            "CREATE TABLE IF NOT EXISTS WebHookEndpointBindings (id TEXT NOT NULL PRIMARY KEY, TenantId TEXT NOT NULL, " +
            "EndpointId TEXT NOT NULL, LastUpdated TEXT NOT NULL, SpaceName TEXT NOT NULL, TaskId TEXT NOT NULL, TaskName TEXT NOT NULL, " +
            "OnPushReceivedAction TEXT NOT NULL, UNIQUE (TenantId, EndpointId))";

        /// <summary>
        /// Over the data context of a configurations store scope, with the lock the store's scopes share.
        /// </summary>
        public WebhookEndpointBindingsRepository(ISyncReadWriteLock @lock, object context)
        {
            this.@lock = @lock;
            this.context = context;
        }

        public static void CreateTable(string sqlFilePath)
        {
            using var connection = new SQLiteConnection("Data Source=" + sqlFilePath);
            connection.Open();
            using var command = new SQLiteCommand(Table, connection);
            command.ExecuteNonQuery();
        }
    }
}
