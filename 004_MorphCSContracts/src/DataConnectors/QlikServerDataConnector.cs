/*
 * Holds connection settings for a Qlik Sense server: host, HTTP or HTTPS, port, and either Windows
 * authentication or an account with password. Read and Save map these to XML attributes and skip
 * the account and password whenever Windows authentication is on. Clone copies every setting. The
 * documentation table lists everything except the credentials.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Represents Qlik Server data connector
    /// </summary>
    [DisplayName("Qlik Sense")]
    [DataConnectorClass("Qlik Sense", "Qlik Sense connector", "", true)]
    [SystemAttribute(KnownSystem.QlikSense)]
    public class QlikServerDataConnector : DataConnectorBase
    {
        /// <summary>
        /// Class name
        /// </summary>
        public const string ClassName = "Qlik Sense";
        private string host = string.Empty;
        private bool useHttps = false;
        /// <summary>
        /// Starts at DefaultHttpPort. Read keeps this value when the port attribute is absent,
        /// because it passes the current Port as its fallback.
        /// </summary>
        private int port = DefaultHttpPort;
        private bool useWindowsAuthentication = false;
        private string account = string.Empty;
        private string password = string.Empty;
        

        /// <inheritdoc />
        public QlikServerDataConnector() { }

        /// <summary>
        /// QlikSense host
        /// </summary>
        public string Host { get => host; set => host = value; }
        /// <summary>
        /// Use HTTPS protocol instead of HTTP?
        /// </summary>
        public bool UseHttps { get => useHttps; set => useHttps = value; }
        /// <summary>
        /// Port number
        /// </summary>
        public int Port { get => port; set => port = value; }
        /// <summary>
        /// Use Windows authentication?
        /// </summary>
        public bool UseWindowsAuthentication { get => useWindowsAuthentication; set => useWindowsAuthentication = value; }
        /// <summary>
        /// Account name
        /// </summary>
        public string Account { get => account; set => account = value; }
        /// <summary>
        /// Password
        /// </summary>
        public string Password { get => password; set => password = value; }

        /// <inheritdoc />
        public override void Read(XElement data)
        {
            base.Read(data);
            this.Host = XmlUtil.GetXAttributeValue(data, XConstants.QlikHostAttrName, true, false);
            this.UseHttps = XmlUtil.GetXAttributeBoolValue(data, XConstants.QlikUseHttpsAttrName, false);
            // Passing this.Port as the default means a missing attribute leaves the port as it was
            // rather than resetting it.
            this.Port = XmlUtil.GetXAttributeIntValue(data, XConstants.QlikPortAttrName, this.Port);
            this.UseWindowsAuthentication =
                XmlUtil.GetXAttributeBoolValue(data, XConstants.QlikUseWindowsAuthAttrName, false);
            // With Windows authentication on, Account and Password are not read and keep their
            // previous values, and Save leaves them out as well.
            if (!this.UseWindowsAuthentication)
            {
                this.Account = data.XReadStringAttr(XConstants.QlikAccountAttrName);
                this.Password = data.XReadStringAttr(XConstants.QlikPasswordAttrName);
            }
        }

        /// <inheritdoc />
        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);

            xml.AddStringAttributeIfNotEmpty(XConstants.QlikHostAttrName, this.Host, false);
            // UseHttps, Port and the Windows flag are always written, so Read finds all three in
            // any XML this method produced and does not fall back to its defaults for them.
            xml.Add(
                XmlUtil.CreateAttribute(XConstants.QlikUseHttpsAttrName, this.UseHttps),
                XmlUtil.CreateAttribute(XConstants.QlikPortAttrName, this.Port),
                XmlUtil.CreateAttribute(XConstants.QlikUseWindowsAuthAttrName, this.UseWindowsAuthentication)
            );
            // Mirrors Read: the credentials are stored only for account-based login.
            if (!this.UseWindowsAuthentication)
            {
                xml.XWriteStringAttr(XConstants.QlikAccountAttrName, this.Account);
                xml.XWriteStringAttr(XConstants.QlikPasswordAttrName, this.Password);
            }

            return xml;
        }

        /// <inheritdoc />
        public override DataConnectorBase Clone()
        {
            var clonedConnector = base.Clone<QlikServerDataConnector>();
            clonedConnector.Host = this.Host;
            clonedConnector.UseHttps = this.UseHttps;
            clonedConnector.Port = this.Port;
            clonedConnector.UseWindowsAuthentication = this.UseWindowsAuthentication;
            // Account and Password are copied even under Windows authentication, although Save
            // would drop them.
            clonedConnector.Account = this.Account;
            clonedConnector.Password = this.Password;

            return clonedConnector;
        }
        
        /// <inheritdoc />
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // Only host, protocol, port and authentication mode are documented; the account and
            // password never appear in the table.
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            // table header
            table.AddRow(new[] { "Attribute", "Value" });
            
            // table values
            table.AddRow(new[] { "Host", this.Host });
            table.AddRow(new[] { "Use HTTPS", ContractsUtil.BoolToYesNo(this.UseHttps)});
            table.AddRow(new[] { "Port", this.Port.ToString()});
            table.AddRow(new[] { "Use Windows Authentication", ContractsUtil.BoolToYesNo(this.UseWindowsAuthentication)});
        }
    }
}
