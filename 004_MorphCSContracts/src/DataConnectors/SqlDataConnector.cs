/*
 * Holds the settings for a SQL Server connection, turns them into a SqlClient connection string,
 * and reads and writes them as XML. GetConnectionString maps the authentication type to builder
 * settings, while HasUserName and HasPassword decide which credentials Read and Save carry, so the
 * three must agree on which types use a user name and a password. GetDatabaseNames lists databases
 * on the server by pointing the static GetConnectionString at the master database and running a
 * query through the static ExecuteReaderCommand. Clone and AreConnectionSettingsEqual work on the
 * same server, database and credential fields.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Microsoft.Data.SqlClient;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Represents the data source properties for a Microsoft SQL Server data source. 
    /// </summary>
    [DisplayName("Microsoft SQL Server")]
    [CapsuleCapableConnector(typeof(DatabaseConnectors.SqlCapsuleRouter))]
    [System(KnownSystem.AzureSQL, KnownSystem.MicrosoftSQLServer)]
    public class SqlDataConnector : DbDataConnectorBase
    {
        /// <summary>
        /// Holds the enum's default value until Read or a caller sets it; it picks the branch
        /// GetConnectionString takes and which credentials Read and Save handle.
        /// </summary>
        private SqlServerAuthenticationType _serverAuthenticationType;
        private string _serverName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;

        /// <summary>
        /// Initializes a new instance of <see cref="SqlDataConnector"/>
        /// </summary>
        public SqlDataConnector()
        {
        }

        /// <summary>
        /// Gets or sets the name of the server where the database resides.
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        /// <summary>
        /// Gets or sets the type of authentication to use when connecting to Microsoft SQL Server.
        /// </summary>
        public SqlServerAuthenticationType AuthenticationType
        {
            get { return _serverAuthenticationType; }
            set { _serverAuthenticationType = value; }
        }

        /// <summary>
        /// Gets or sets the user name for the data source.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Gets or sets the password for the data source.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Builds the string from the current property values, so a change to any of them shows up
        /// in the next call; the static overload does the work.
        /// </summary>
        public override string GetConnectionString()
        {
            return GetConnectionString(
                ServerName,
                DatabaseName,
                AuthenticationType,
                UserName,
                Password,
                CustomProperties);
        }

        /// <summary>
        /// Takes raw values so that callers such as GetDatabaseNames can put in another database
        /// name. Encrypt is set to Optional, so the connection does not require encryption. Any
        /// authentication type not handled in the switch throws UnsupportedEnumValueException, so a
        /// new enum member needs a case here as well as a decision in HasUserName and HasPassword.
        /// </summary>
        public static string GetConnectionString(
            string serverName,
            string databaseName,
            SqlServerAuthenticationType authenticationType,
            string userName,
            string password,
            KeyValuePairCollection customProperties)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                Encrypt = SqlConnectionEncryptOption.Optional
            };

            switch (authenticationType)
            {
                // SQL logins turn integrated security off explicitly and send both the user name
                // and the password.
                case SqlServerAuthenticationType.SqlServer:
                    builder.IntegratedSecurity = false;
                    builder.UserID = userName;
                    builder.Password = password;
                    break;
                // Windows integrated security uses the process identity, so the user name and
                // password are not written even when they are set.
                case SqlServerAuthenticationType.WindowsIntegrated:
                    builder.IntegratedSecurity = true;
                    break;
                case SqlServerAuthenticationType.AzureAdIntegrated:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryIntegrated;
                    break;
                case SqlServerAuthenticationType.AzureAdPassword:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword;
                    builder.UserID = userName;
                    builder.Password = password;
                    break;
                // Interactive and managed identity send only the user name, which matches
                // HasUserName being true and HasPassword false for these types.
                case SqlServerAuthenticationType.AzureAdInteractive:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryInteractive;
                    builder.UserID = userName;
                    break;
                case SqlServerAuthenticationType.AzureManagedServiceIdentity:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryManagedIdentity;
                    builder.UserID = userName;
                    break;
                case SqlServerAuthenticationType.AzureServicePrincipal:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryServicePrincipal;
                    builder.UserID = userName;
                    builder.Password = password;
                    break;
                default:
                    throw new UnsupportedEnumValueException(authenticationType);
            }

            // Custom properties are applied only after the server, database and authentication
            // settings are in place.
            DbDataConnectorBase.AddCustomPropertiesToBuilder(builder, customProperties);
            return builder.ConnectionString;
        }

        public override System.Data.Common.DbProviderFactory GetFactory()
        {
            return SqlClientFactory.Instance;
        }

        /// <summary>
        /// Connects to the master database rather than DatabaseName, so the list can be fetched
        /// before a database is chosen. The current server, credentials and custom properties are
        /// still used. Names come back sorted in ascending order, and a server with no databases
        /// gives an empty list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDatabaseNames()
        {
            var databaseNames = new System.Collections.Generic.List<string>();

            ExecuteReaderCommand(
                GetConnectionString(ServerName, "master", AuthenticationType, UserName, Password, CustomProperties),
                "SELECT DISTINCT name FROM sys.databases ORDER BY name ASC;",
                reader => { databaseNames.Add(reader.GetString(0)); });

            return databaseNames;
        }

        /// <summary>
        /// Opens a new connection on each call, runs the command, and calls readAction once per row
        /// with the reader positioned on that row. The reader, command and connection are disposed
        /// in reverse order when reading ends or throws, so readAction must not keep the reader.
        /// Parameters are added in the order given, and with none the text runs as it is.
        /// </summary>
        public static void ExecuteReaderCommand(
            string connectionString,
            string commandText,
            System.Action<SqlDataReader> readAction,
            params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = commandText;
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            readAction.Invoke(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls the base class first so the shared attributes load before these. ServerName and
        /// DatabaseName are required attributes.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);

            ServerName = XmlUtil.GetXAttributeValue(data, FileTags.Connection.ServerName, required: true);
            DatabaseName = XmlUtil.GetXAttributeValue(data, FileTags.Connection.DatabaseName, required: true);
            // When the boolean integrated-security attribute is present it decides the type, and
            // only WindowsIntegrated or SqlServer can result. Otherwise the AuthenticationType
            // attribute is read, and SqlServer is used when it is absent. Save never writes the
            // boolean attribute, so a file read this way is written back with AuthenticationType
            // instead.
            if (data.Attribute(FileTags.Connection.UseWindowsIntegratedSecurity) != null)
            {
                AuthenticationType = XmlUtil.GetXAttributeBoolValue(data, FileTags.Connection.UseWindowsIntegratedSecurity, required: true)
                    ? SqlServerAuthenticationType.WindowsIntegrated
                    : SqlServerAuthenticationType.SqlServer;
            }
            else
            {
                AuthenticationType = XmlUtil.GetXAttributeEnumValue(
                    data,
                    FileTags.Connection.AuthenticationType,
                    SqlServerAuthenticationType.SqlServer);
            }

            // Credentials are read only for types that use them, so the authentication type must
            // be settled first. For other types, UserName and Password keep the values they
            // already had.
            if (HasUserName(AuthenticationType))
            {
                UserName = XmlUtil.GetEncryptedXElementValue(
                    data,
                    FileTags.Connection.UserName,
                    EncryptionLibrary.EncryptionUtil.DefaultKey);
            }

            if (HasPassword(AuthenticationType))
            {
                // The password uses a different key from the user name. Save must encrypt each
                // field with the same key that is used here, or the value will not decrypt.
                Password = XmlUtil.GetEncryptedXElementValue(
                    data,
                    FileTags.Connection.Password,
                    EncryptionLibrary.EncryptionUtil.DefaultKey2);
            }
        }

        /// <summary>
        /// Adds the server, database and authentication type as attributes on the element from the
        /// base class. It then adds the user name and password as encrypted child elements only
        /// when HasUserName or HasPassword allow, which mirrors Read.
        /// </summary>
        public override XElement Save(string name)
        {
            var xelement = base.Save(name);

            xelement.Add(new object[]
            {
                XmlUtil.CreateAttribute(FileTags.Connection.ServerName, ServerName),
                XmlUtil.CreateAttribute(FileTags.Connection.DatabaseName, DatabaseName),
                XmlUtil.CreateAttribute(FileTags.Connection.AuthenticationType, AuthenticationType)
            });
            if (HasUserName(AuthenticationType))
            {
                XmlUtil.AddEncryptedXElement(
                    xelement,
                    FileTags.Connection.UserName,
                    UserName,
                    EncryptionLibrary.EncryptionUtil.DefaultKey);
            }

            if (HasPassword(AuthenticationType))
            {
                XmlUtil.AddEncryptedXElement(
                    xelement,
                    FileTags.Connection.Password,
                    Password,
                    EncryptionLibrary.EncryptionUtil.DefaultKey2);
            }

            return xelement;
        }

        /// <summary>
        /// Starts from the base class copy for the shared settings, then copies each connection
        /// field so the clone connects in the same way.
        /// </summary>
        public override DataConnectorBase Clone()
        {
            var connectionProperties = base.Clone<SqlDataConnector>();

            connectionProperties.ServerName = ServerName;
            connectionProperties.DatabaseName = DatabaseName;
            connectionProperties.AuthenticationType = AuthenticationType;
            connectionProperties.UserName = UserName;
            connectionProperties.Password = Password;

            return connectionProperties;
        }

        /// <summary>
        /// Two connectors match only when both are SqlDataConnector and their name, server,
        /// database, user name and authentication type are equal. The password and custom
        /// properties are not compared, so connectors that differ only in those count as equal.
        /// </summary>
        public override bool AreConnectionSettingsEqual(object obj)
        {
            var connectionProperties = obj as SqlDataConnector;
            return connectionProperties != null
                && (Name == connectionProperties.Name
                    && ServerName == connectionProperties.ServerName
                    && DatabaseName == connectionProperties.DatabaseName
                    && UserName == connectionProperties.UserName
                    && AuthenticationType == connectionProperties.AuthenticationType);
        }

        /// <summary>
        /// Builds a two-column table with a header row, then rows for the server, the database and
        /// the description of the authentication type. Credentials are left out.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow(
                Constants.DocumentationText.Parameter,
                Constants.DocumentationText.Value);
            table.AddRow(
                Constants.DocumentationText.Server,
                ServerName);
            table.AddRow(
                Constants.DocumentationText.Database,
                DatabaseName);
            table.AddRow(
                Constants.DocumentationText.AuthenticationType,
                _serverAuthenticationType.GetEnumDescription());
        }

        /// <summary>
        /// Determines if a given <see cref="SqlServerAuthenticationType"/> requires a username.
        /// </summary>
        public static bool HasUserName(SqlServerAuthenticationType authenticationType)
        {
            // True for the five types whose branch in GetConnectionString sets UserID.
            // WindowsIntegrated and AzureAdIntegrated take neither credential.
            return authenticationType.IsOneOf(
                SqlServerAuthenticationType.SqlServer,
                SqlServerAuthenticationType.AzureAdPassword,
                SqlServerAuthenticationType.AzureAdInteractive,
                SqlServerAuthenticationType.AzureManagedServiceIdentity,
                SqlServerAuthenticationType.AzureServicePrincipal);
        }

        /// <summary>
        /// Determines if a given <see cref="SqlServerAuthenticationType"/> requires a password.
        /// </summary>
        public static bool HasPassword(SqlServerAuthenticationType authenticationType)
        {
            // A subset of HasUserName: the interactive and managed-identity types keep a user name
            // but no password.
            return authenticationType.IsOneOf(
                SqlServerAuthenticationType.SqlServer,
                SqlServerAuthenticationType.AzureAdPassword,
                SqlServerAuthenticationType.AzureServicePrincipal);
        }

        /// <summary>
        /// Identifies if a <see cref="SqlServerAuthenticationType"/> refuses per user impersonation.
        /// </summary>
        public static bool IsPerUserRefused(SqlServerAuthenticationType authenticationType)
        {
            // The exact negation of HasPassword, so every type without a stored password gives
            // true, including WindowsIntegrated.
            return !authenticationType.IsOneOf(
                SqlServerAuthenticationType.SqlServer,
                SqlServerAuthenticationType.AzureAdPassword,
                SqlServerAuthenticationType.AzureServicePrincipal);
        }
    }
}
