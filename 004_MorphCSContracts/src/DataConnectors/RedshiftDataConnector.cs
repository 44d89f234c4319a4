/*
 * Holds connection settings for an Amazon Redshift database and turns them into an Npgsql
 * connection string, using Npgsql's Redshift compatibility mode. GetConnectionString and
 * GetFactory together give the database base class what it needs to open connections. Read, Save
 * and Clone carry server, port, database, user, password and the SSL flag through XML attributes.
 * AreConnectionSettingsEqual compares the connector name and every setting except the password.
 */
using System.Data.Common;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Npgsql;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Represents Amazon Redshift data connector
    /// </summary>
    [DisplayName("Amazon Redshift")]
    [SystemAttribute(KnownSystem.Redshift)]
    [CapsuleCapableConnector(typeof(RedshiftCapsuleRouter))]
    public class RedshiftDataConnector : DbDataConnectorBase
    {
        private bool useSSL = false;
        private string serverName = string.Empty;
        /// <summary>
        /// 5439 applies only to a newly constructed connector. Read overwrites it with the nullable
        /// attribute value, and a null port leaves the choice to the Npgsql builder.
        /// </summary>
        private int? port = 5439;
        private string userName = string.Empty;
        private string password = string.Empty;
        
        
        /// <inheritdoc />
        public RedshiftDataConnector() { }

        /// <summary>
        /// Server name
        /// </summary>
        public string ServerName { get => serverName; set => serverName = value; }
        /// <summary>
        /// Port number
        /// </summary>
        public int? Port { get => port; set => port = value; }
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get => userName; set => userName = value; }
        /// <summary>
        /// Password
        /// </summary>
        public string Password { get => password; set => password = value; }
        /// <summary>
        /// Use encryption?
        /// </summary>
        public bool UseSSL { get => useSSL; set => useSSL = value; }

        /// <inheritdoc />
        public override string GetConnectionString()
        {
            // A blank server name falls back to localhost. SSL is either Prefer, which encrypts
            // when the server offers it, or Disable, and never Require.
            var builder = new NpgsqlConnectionStringBuilder()
            {
                Host = !string.IsNullOrWhiteSpace(this.ServerName) ? this.ServerName : "localhost",
                Database = this.DatabaseName,
                Username = this.UserName,
                Password = this.Password,
                ServerCompatibilityMode = ServerCompatibilityMode.Redshift,
                SslMode = this.UseSSL ? SslMode.Prefer : SslMode.Disable
            };

            // Without a port the builder keeps its own default, which is PostgreSQL's 5432 rather
            // than Redshift's 5439.
            if (Port.HasValue)
                builder.Port = Port.Value;

            // Applied last, after all the standard keys above are already in place on the builder.
            AddCustomPropertiesToBuilder(builder);
            return builder.ConnectionString;
        }

        /// <inheritdoc />
        public override DbProviderFactory GetFactory()
        {
            // Returns the shared Npgsql provider instance rather than creating a factory.
            return NpgsqlFactory.Instance;
        }
        
        /// <inheritdoc />
        public override void Read(XElement data)
        {
            base.Read(data);
            this.ServerName = XmlUtil.GetXAttributeValue(data, XConstants.RedshiftServerNameAttrName, true, false);
            // Unlike the field initializer, this may leave Port null. In that case Save omits the
            // port attribute and GetConnectionString falls back to the builder's default.
            this.Port = XmlUtil.GetXAttributeNullableIntValue(data, XConstants.RedshiftPortAttrName);
            // DatabaseName belongs to the base class, but this connector reads and writes it under
            // its own Redshift attribute name.
            this.DatabaseName = XmlUtil.GetXAttributeValue(data, XConstants.RedshiftDatabaseNameAttrName, true, false);
            this.UserName = data.XReadStringAttr(XConstants.RedshiftUserNameAttrName);
            this.Password = data.XReadStringAttr(XConstants.RedshiftPasswordAttrName);
            this.UseSSL = XmlUtil.GetXAttributeBoolValue(data, XConstants.RedshiftUseSslAttrName, false);
        }

        /// <inheritdoc />
        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);
            
            xml.Add(
                XmlUtil.CreateAttribute(XConstants.RedshiftServerNameAttrName, this.ServerName),
                XmlUtil.CreateAttribute(XConstants.RedshiftDatabaseNameAttrName, this.DatabaseName),
                XmlUtil.CreateAttribute(XConstants.RedshiftUseSslAttrName, this.UseSSL)
            );
            // Port is written only when set, so a null port round-trips as a missing attribute.
            if (this.Port.HasValue)
            {
                xml.Add(XmlUtil.CreateAttribute(XConstants.RedshiftPortAttrName, this.Port.Value));
            }
            xml.XWriteStringAttr(XConstants.RedshiftUserNameAttrName, this.UserName);
            xml.XWriteStringAttr(XConstants.RedshiftPasswordAttrName, this.Password);
            
            return xml;
        }

        /// <inheritdoc />
        public override DataConnectorBase Clone()
        {
            var clonedConnector = base.Clone<RedshiftDataConnector>();
            clonedConnector.ServerName = this.ServerName;
            clonedConnector.DatabaseName = this.DatabaseName;
            clonedConnector.Port = this.Port;
            clonedConnector.UserName = this.UserName;
            clonedConnector.Password = this.Password;
            clonedConnector.UseSSL = this.UseSSL;
            return clonedConnector;
        }

        /// <inheritdoc />
        public override bool AreConnectionSettingsEqual(object obj)
        {
            // Returns false for null and for any other connector type, since the pattern match
            // fails for both. Password is not compared, so two connectors that differ only in
            // password count as equal.
            if (obj is RedshiftDataConnector redshiftDataConnector)
            {
                return
                    this.Name == redshiftDataConnector.Name &&
                    this.ServerName == redshiftDataConnector.ServerName &&
                    this.Port == redshiftDataConnector.Port &&
                    this.DatabaseName == redshiftDataConnector.DatabaseName &&
                    this.UserName == redshiftDataConnector.UserName &&
                    this.UseSSL == redshiftDataConnector.UseSSL;
            }

            return false;
        }

        /// <inheritdoc />
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            // table header
            table.AddRow(new[] { "Attribute", "Value" });

            // table values
            table.AddRow(new[] { "Server", this.ServerName });
            // The port row appears only when a port is set; user name and password are never
            // documented.
            if (Port.HasValue)
                table.AddRow(new[] { "Port", this.Port.ToString() });
            table.AddRow(new[] { "Database", this.DatabaseName });
            table.AddRow(new[] { "Use SSL", ContractsUtil.BoolToYesNo(this.UseSSL) });
        }
    }
}
