using System.Data.SQLite;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The tables of the identities store as its repositories read and write them (columns, names
    /// and kinds from the repositories and mappers: text ids, Unix-millisecond times; the unique keys the identity
    /// management command handlers name in their constraint cases).
    /// </summary>
    public static class IdentitiesDbSchema
    {
        public const string UserGroups =
            "CREATE TABLE IF NOT EXISTS UserGroups (" +
            "UserGroupId TEXT NOT NULL PRIMARY KEY, DisplayName TEXT NOT NULL, NameNormalized TEXT NOT NULL, " +
            "IdpId TEXT NOT NULL, ExtGroupObjectId TEXT NOT NULL, ExtGroupPrincipalName TEXT, State TEXT NOT NULL, " +
            "Notes TEXT, RowVersion TEXT NOT NULL, LastUpdated INTEGER NOT NULL, CreatedOn INTEGER NOT NULL, " +
            "LinkedByUserId TEXT, LinkedByUserName TEXT, SearchLookup TEXT NOT NULL, DocumentRev TEXT NOT NULL, " +
            "Signature TEXT NOT NULL, UNIQUE (IdpId, ExtGroupObjectId), UNIQUE (IdpId, NameNormalized))";

        public const string UserAccounts =
            "CREATE TABLE IF NOT EXISTS UserAccounts (" +
            "Id TEXT NOT NULL PRIMARY KEY, FullName TEXT, UserName TEXT NOT NULL, Email TEXT, EmailNormalized TEXT UNIQUE, " +
            "State TEXT NOT NULL, LastSignin INTEGER, UserNameNormalized TEXT NOT NULL UNIQUE, Notes TEXT, " +
            "RowVersion TEXT NOT NULL, DocumentRev TEXT NOT NULL, LastUpdated INTEGER NOT NULL, SearchLookup TEXT NOT NULL, " +
            "Signature TEXT NOT NULL, IdentityProviders TEXT, PermissionsXml TEXT NOT NULL)";

        public const string UserLogins =
            "CREATE TABLE IF NOT EXISTS UserLogins (" +
            "UserLoginId TEXT NOT NULL PRIMARY KEY, UserId TEXT NOT NULL, IdpId TEXT NOT NULL, UserPrincipalName TEXT NOT NULL, " +
            "UserObjectId TEXT NOT NULL, LinkType TEXT NOT NULL, DeferredLinkObjectId TEXT, DeferredLinkObjectIdNormalized TEXT, " +
            "Notes TEXT, LastSignin INTEGER, RowVersion TEXT NOT NULL, LastUpdated INTEGER NOT NULL, LinkedByUserId TEXT, " +
            "LinkedByUserName TEXT, Signature TEXT NOT NULL, UNIQUE (UserId, IdpId), UNIQUE (IdpId, UserObjectId), UNIQUE (IdpId, DeferredLinkObjectIdNormalized))";

        public const string Roles =
            "CREATE TABLE IF NOT EXISTS Roles (" +
            "RoleId TEXT NOT NULL PRIMARY KEY, RoleName TEXT NOT NULL, RoleNameNormalized TEXT NOT NULL, RoleType TEXT NOT NULL, " +
            "RoleKind TEXT NOT NULL, ResourceId TEXT NOT NULL, Scope TEXT NOT NULL, RolePermissionsXml TEXT NOT NULL, " +
            "DocumentRev TEXT NOT NULL, LastUpdated INTEGER NOT NULL, Notes TEXT, Signature TEXT NOT NULL, " +
            "UNIQUE (Scope, ResourceId, RoleNameNormalized))";

        public const string RoleAssignments =
            "CREATE TABLE IF NOT EXISTS RoleAssignments (" +
            "RoleAssignmentId TEXT NOT NULL PRIMARY KEY, RoleId TEXT NOT NULL, Scope TEXT NOT NULL, ResourceId TEXT NOT NULL, " +
            "AssignmentKind TEXT NOT NULL, UserId TEXT, GroupId TEXT, FirstlyAssignedOn INTEGER NOT NULL, AssignedOn INTEGER NOT NULL, " +
            "Signature TEXT NOT NULL)";

        public const string UserIntIdentities =
            "CREATE TABLE IF NOT EXISTS UserIntIdentities (" +
            "UserId TEXT NOT NULL PRIMARY KEY, PasswordHash TEXT NOT NULL, BadLogonCount INTEGER NOT NULL, LastPasswordSet INTEGER, " +
            "LastPasswordSetByUserId TEXT, LastPasswordSetByUserName TEXT, AccountLockoutTime INTEGER, LastSignin INTEGER, " +
            "LastFailedSigninAttempt INTEGER, Notes TEXT, DocumentRev TEXT NOT NULL, Signature TEXT NOT NULL)";

        public const string UserIntPasswordHistory =
            "CREATE TABLE IF NOT EXISTS UserIntPasswordHistory (" +
            "UserId TEXT NOT NULL, SetByUserId TEXT NOT NULL, SetByUserName TEXT NOT NULL, SetAt INTEGER NOT NULL, PasswordHash TEXT NOT NULL)";

        public const string UserSessions =
            "CREATE TABLE IF NOT EXISTS UserSessions (" +
            "UserSessionId TEXT NOT NULL PRIMARY KEY, UserId TEXT NOT NULL, UserLoginId TEXT, IdpId TEXT NOT NULL, CreatedOn INTEGER NOT NULL, " +
            "LastRenewal INTEGER, ValidTill INTEGER NOT NULL, SessionDataXml TEXT NOT NULL, LastUpdated INTEGER NOT NULL, State TEXT NOT NULL, " +
            "CloseReason TEXT, LastRenewalIp TEXT, Signature TEXT NOT NULL)";

        /// <summary>Creates the tables that the file does not hold yet.</summary>
        public static void Create(string sqlFilePath)
        {
            using var connection = new SQLiteConnection("Data Source=" + sqlFilePath);
            connection.Open();
            foreach (var table in new[] { UserGroups, UserAccounts, UserLogins, Roles, RoleAssignments, UserIntIdentities, UserIntPasswordHistory, UserSessions })
            {
                using var command = connection.CreateCommand();
                command.CommandText = table;
                command.ExecuteNonQuery();
            }
        }
    }
}
