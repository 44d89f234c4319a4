namespace Morph.CSContracts.Properties
{
    public static partial class Resources
    {
        /// <summary>
        /// Shown when an id (a key hash) is empty.
        /// </summary>
        public static string EnterId => "Enter an ID.";

        /// <summary>
        /// The SQL that creates the tables of the SQLite repositories.
        /// </summary>
        public static class SqliteStatements
        {
            /// <summary>
            /// The credential vault's tables as the first vault version made them; the migrations in
            /// CredentialVault bring them to the current version (5840 empties MasterKey; 5855 renames MasterKey.Key
            /// to KeyData and adds KeyType, and adds Credentials.KekThumbprint and DEK). _Migrations records the
            /// migrations done.
            /// </summary>
            public static class CredentialVault
            {
                public const string CreateMasterKeySchema =
                    @"CREATE TABLE IF NOT EXISTS _Migrations (
                        Version TEXT NOT NULL PRIMARY KEY,
                        InstalledAt TEXT
                    );
                    CREATE TABLE IF NOT EXISTS MasterKey (
                        CKI TEXT NOT NULL PRIMARY KEY,
                        Thumbprint TEXT NOT NULL UNIQUE,
                        Key TEXT NOT NULL,
                        KeyEntropy TEXT,
                        InsertedAt INTEGER,
                        KeyCreatedAt INTEGER,
                        CreatedBy TEXT,
                        Source TEXT
                    );";

                public const string CreateCredentialsSchema =
                    @"CREATE TABLE IF NOT EXISTS Credentials (
                        Id TEXT NOT NULL,
                        Usage TEXT NOT NULL,
                        Scope TEXT NOT NULL,
                        Entropy TEXT,
                        Value TEXT,
                        LastUsed INTEGER,
                        PRIMARY KEY (Id, Usage, Scope)
                    );";
            }
        }
    }
}
