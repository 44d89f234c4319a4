/*
 * Holds MySQL connection settings and turns them into a connection string through
 * MySqlConnectionStringBuilder, with MySqlClientFactory as the provider factory. Read and Save
 * move the settings to and from XML, storing the user name and password salted with salts that
 * subclasses may override. CloneTo copies the fields so derived connectors can reuse it from their
 * own Clone.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using MySql.Data.MySqlClient;
using System;
using System.Data.Common;
using System.Xml.Linq;
using Attribs = Morph.CSContracts.Attributes;
using Oops = Morph.CSContracts.Constants.Oops;

namespace Morph.CSContracts.DataConnectors
{
    [Attribs.DisplayName("MySQL")]
    [Capabilities.SystemAttribute(Capabilities.KnownSystem.MySQL)]
    [Attribs.CapsuleCapableConnector(typeof(DatabaseConnectors.MySqlCapsuleRouter))]
    public class MySqlDataConnector : DbDataConnectorBase
    {
        private string serverName = string.Empty;

        /// <summary>
        /// Defaults to the usual MySQL port; null leaves the port out of both the connection string
        /// and the saved XML.
        /// </summary>
        private int? port = 3306;
        private string userName = string.Empty;
        private string password = string.Empty;

        public MySqlDataConnector()
        {
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public int? Port
        {
            get { return port; }
            set { port = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// A blank or whitespace ServerName falls back to a constant server. ConvertZeroDateTime
        /// makes the driver return DateTime.MinValue for zero date values. Custom properties are
        /// added after the standard ones.
        /// </summary>
        public override string GetConnectionString()
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = !String.IsNullOrWhiteSpace(ServerName) ? ServerName : Oops._14896219f1bdfafed1968c64921ad49a,
                Database = DatabaseName,
                UserID = UserName,
                Password = Password,
                ConvertZeroDateTime = true
            };

            if (Port.HasValue)
            {
                builder.Port = (uint)Port.Value;
            }

            AddCustomPropertiesToBuilder(builder);
            return builder.ConnectionString;
        }

        public override DbProviderFactory GetFactory()
        {
            return MySqlClientFactory.Instance;
        }

        /// <summary>
        /// Virtual so a derived connector can store credentials under other salts; Read and Save
        /// both go through these properties, so a stored value reads back only with the same salt.
        /// </summary>
        protected virtual string UserNameSalt => Oops._14896299efbd8385ac3574f6c80ed419;

        protected virtual string PasswordSalt => Oops._14896278f8f6400373adf125972de7de;

        public override void Read(XElement data)
        {
            base.Read(data);
            ServerName = XmlUtil.GetXAttributeValue(data, Oops._14896321916e07924a1f511a73ce1274);
            Port = XmlUtil.GetXAttributeNullableIntValue(data, Oops._1489633891e560859983075a85686e35);
            DatabaseName = XmlUtil.GetXAttributeValue(data, Oops._14896349e9c9f2741e335df6740d99ef);
            UserName = XmlUtil.GetXAttributeSaltValue(data, Oops._14749222c679bac9c1a0edf67c198f17, UserNameSalt);
            Password = XmlUtil.GetXAttributeSaltValue(data, Oops._14749280ad23df984c54ec337a5b1cff, PasswordSalt);
        }

        public override XElement Save(string name)
        {
            var element = base.Save(name);

            // ServerName and DatabaseName are always written, even when empty, while the
            // credentials below are skipped when empty.
            element.Add(
                XmlUtil.CreateAttribute(Oops._14896321916e07924a1f511a73ce1274, ServerName),
                XmlUtil.CreateAttribute(Oops._14896349e9c9f2741e335df6740d99ef, DatabaseName));

            if (Port != null)
            {
                element.Add(XmlUtil.CreateAttribute(Oops._1489633891e560859983075a85686e35, Port.Value));
            }

            XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14749222c679bac9c1a0edf67c198f17, UserName, UserNameSalt);
            XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14749280ad23df984c54ec337a5b1cff, Password, PasswordSalt);

            return element;
        }

        public override DataConnectorBase Clone()
        {
            var result = Clone<MySqlDataConnector>();
            CloneTo(result);
            return result;
        }

        /// <summary>
        /// Protected so derived connectors can copy these fields into their own clone; it also
        /// covers DatabaseName, which this type gets from its base.
        /// </summary>
        protected void CloneTo(MySqlDataConnector dataConnector)
        {
            dataConnector.ServerName = ServerName;
            dataConnector.DatabaseName = DatabaseName;
            dataConnector.Port = Port;
            dataConnector.UserName = UserName;
            dataConnector.Password = Password;
        }

        /// <summary>
        /// Compares Name, server, port, database and user name but not the password, so connectors
        /// that differ only in password count as equal. Because of the as cast, an instance of a
        /// derived type also passes, while any other object or null gives false.
        /// </summary>
        public override bool AreConnectionSettingsEqual(object obj)
        {
            var c = obj as MySqlDataConnector;
            if (c != null)
            {
                return Name == c.Name
                       && ServerName == c.ServerName
                       && Port == c.Port
                       && DatabaseName == c.DatabaseName
                       && UserName == c.UserName;
            }

            return false;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);
            table.AddRow(Oops._1471348759a471d26fb9535aa4b6b3, Oops._1476976701f49397d24b337a291cb75);
            table.AddRow(Oops._1489643221428b07f416988868abf3d9, ServerName);
            table.AddRow(Oops._1476427903e1ea985276492f87f815e8, DatabaseName);
            // The port row is listed only when a port is set.
            if (Port.HasValue)
                table.AddRow(Oops._1489633891e560859983075a85686e35, Port.ToString());
        }
    }
}
