using System.Data.SQLite;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The tables of the configurations store as its repositories read and write them (columns and names
    /// from the repositories and the row records of the store; dates as the SQLite provider writes them).
    /// </summary>
    public static class ConfigurationsDbSchema
    {
        public const string StorageVersions =
            "CREATE TABLE IF NOT EXISTS StorageVersions (Name TEXT NOT NULL PRIMARY KEY, Version INTEGER NOT NULL)";

        public const string DynamicLicenseAssignments =
            "CREATE TABLE IF NOT EXISTS DynamicLicenseAssignments (" +
            "Id TEXT NOT NULL PRIMARY KEY, LastUpdated TEXT NOT NULL, RowVersion TEXT NOT NULL, UserName TEXT NOT NULL, " +
            "PackName TEXT NOT NULL, LastTokenIssueTime TEXT, LastUserActivity TEXT, AppVersion TEXT, AppName TEXT, " +
            "LastIssuedTokenExpirationTime TEXT, TokenDurationSeconds INTEGER NOT NULL, Tags TEXT, QuarantinedOn TEXT)";

        /// <summary>Creates the tables that the file does not hold yet.</summary>
        public static void Create(string sqlFilePath)
        {
            using var connection = new SQLiteConnection("Data Source=" + sqlFilePath);
            connection.Open();
            foreach (var table in new[] { StorageVersions, DynamicLicenseAssignments, WebhookEndpointBindingsRepository.Table, WebSpacesRepository.Table, WebTasksRepository.Table, DynamicAdvancedSpaceLicenseAssignmentsRepository.Table })
            {
                using var command = new SQLiteCommand(table, connection);
                command.ExecuteNonQuery();
            }
        }
    }
}
