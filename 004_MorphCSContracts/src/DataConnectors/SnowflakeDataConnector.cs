/*
 * Describes a Snowflake database connection and turns it into a Snowflake.Data connection string.
 * The server is named either by Account or by Host (with the account taken from the host's first
 * label), and credentials come from one of four authentication types, each with its own fields.
 * Read and Save persist only the fields of the active authentication type, and only Account or
 * Host depending on UseAccount. AreConnectionSettingsEqual compares the non-secret identity of two
 * connections. The static helpers derive an account from a host name or from a URL.
 */
using System;
using System.Data.Common;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Snowflake.Data.Client;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Snowflake")]
    [SystemAttribute(KnownSystem.Snowflake)]
    public class SnowflakeDataConnector : DbDataConnectorBase
    {
        private SnowflakeAuthenticationType m_AuthenticationType = SnowflakeAuthenticationType.PasswordBased;
        private string m_UserName = string.Empty;
        private string m_Password = string.Empty;
        private string m_PrivateKeyFileName = string.Empty;
        /// <summary>
        /// Stays null until loaded or set; the PrivateKey branch of GetConnectionString needs it to
        /// be non-null.
        /// </summary>
        private byte[] m_PrivateKeyContent = null;
        private DateTime? m_PrivateKeyDate = null;
        private string m_PrivateKeyPassphrase = string.Empty;
        private string m_AccessToken = string.Empty;

        private string m_Host = string.Empty;
        private string m_Account = string.Empty;
        /// <summary>
        /// The field defaults to true, but Read sets false when the XML has no such attribute.
        /// </summary>
        private bool m_UseAccount = true;

        public SnowflakeDataConnector()
        {
        }

        public SnowflakeAuthenticationType AuthenticationType { get => m_AuthenticationType; set => m_AuthenticationType = value; }
        public string UserName { get => m_UserName; set => m_UserName = value; }
        public string Password { get => m_Password; set => m_Password = value; }
        public string PrivateKeyFileName { get => m_PrivateKeyFileName; set => m_PrivateKeyFileName = value; }
        public byte[] PrivateKeyContent { get => m_PrivateKeyContent; set => m_PrivateKeyContent = value; }
        public DateTime? PrivateKeyDate { get => m_PrivateKeyDate; set => m_PrivateKeyDate = value; }
        public string PrivateKeyPassphrase { get => m_PrivateKeyPassphrase; set => m_PrivateKeyPassphrase = value; }
        public string AccessToken { get => m_AccessToken; set => m_AccessToken = value; }

        public string Host { get => m_Host; set => m_Host = value; }
        public string Account { get => m_Account; set => m_Account = value; }
        public bool UseAccount { get => m_UseAccount; set => m_UseAccount = value; }

        /// <summary>
        /// Keys are added in a fixed order: server identity, user, the credentials of the active
        /// authentication type, database, then custom properties. With UseAccount false and Host
        /// "acct1.region.example", both the account "acct1" and the full host are added. Any
        /// authentication type not handled by these branches throws instead of yielding a
        /// connection string without credentials.
        /// </summary>
        public override string GetConnectionString()
        {
            var builder = new SnowflakeDbConnectionStringBuilder();
            if (this.UseAccount)
            {
                builder.Add(dw.alr(14898068), Account);
            }
            else
            {
                builder.Add(dw.alr(14898068), GetAccountFromHost(this.Host));
                builder.Add(dw.alr(14898146), Host);
            }
            builder.Add(dw.alr(14898157), UserName);

            if (AuthenticationType == SnowflakeAuthenticationType.PasswordBased)
            {
                builder.Add(dw.alr(14898168), Password);
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.PasswordBasedMfa)
            {
                builder.Add(dw.alr(14898168), Password);
                builder.Add(dw.alr(14898119), dw.alr(14898139));
                builder.Add(dw.alr(14898231), dw.alr(14789813));
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.PrivateKey)
            {
                // The key bytes are read as ASCII text and passed on unchanged, so the stored
                // content must already be text.
                var privateKeyBase64 = Encoding.ASCII.GetString(this.PrivateKeyContent);
                builder.Add(dw.alr(14898119), dw.alr(14898198));
                builder.Add(dw.alr(14898282), privateKeyBase64);
                // The passphrase key is added only for an encrypted key; an empty passphrase
                // leaves it out.
                if (!string.IsNullOrEmpty(this.PrivateKeyPassphrase))
                {
                    builder.Add(dw.alr(14898300), this.PrivateKeyPassphrase);
                }
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.ProgrammaticAccessToken)
            {
                builder.Add(dw.alr(14898119), dw.alr(14898258));
                builder.Add(dw.alr(14898354), this.AccessToken);
            }
            else
            {
                throw new UnsupportedEnumValueException(AuthenticationType);
            }

            builder.Add(dw.alr(14898366), DatabaseName);
            // Runs after the built-in keys, so custom properties are applied last.
            this.AddCustomPropertiesToBuilder(builder);
            return builder.ConnectionString;
        }

        public override DbProviderFactory GetFactory()
        {
            return SnowflakeDbFactory.Instance;
        }

        /// <summary>
        /// Only one of Account or Host is read; the other keeps whatever value this instance
        /// already had. A missing authentication type falls back to PasswordBased.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);
            UseAccount = data.GetXAttributeBoolValue(dw.alr(14898311), false);
            if (UseAccount)
            {
                Account = data.GetXAttributeValue(dw.alr(14900153), true);
            }
            else
            {
                Host = data.GetXAttributeValue(dw.alr(14800669), true);
            }
            DatabaseName = data.GetXAttributeValue(dw.alr(14896349), true);
            UserName = data.GetXmlTextSecurely(dw.alr(14749222), dw.alr(14898328));
            AuthenticationType = data.GetXAttributeEnumValue<SnowflakeAuthenticationType>(dw.alr(14714818), SnowflakeAuthenticationType.PasswordBased);

            if (AuthenticationType == SnowflakeAuthenticationType.PasswordBased)
            {
                Password = data.GetXmlTextSecurely(dw.alr(14749280), dw.alr(14898371));
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.PasswordBasedMfa)
            {
                Password = data.GetXmlTextSecurely(dw.alr(14749280), dw.alr(14898371));
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.PrivateKey)
            {
                PrivateKeyFileName = data.GetXAttributeValue(dw.alr(14719607), true);
                // Key content and date are read only when a file name was stored, matching Save.
                if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
                {
                    PrivateKeyContent = data.GetXmlBinaryContentSecurely(dw.alr(14719568), dw.alr(14898478));
                    PrivateKeyDate = data.GetXAttributeNullableDateTimeValue(dw.alr(14719635));
                }
                PrivateKeyPassphrase = data.GetXmlTextSecurely(dw.alr(14898457), dw.alr(14898548));
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.ProgrammaticAccessToken)
            {
                AccessToken = data.GetXmlTextSecurely(dw.alr(14899301), dw.alr(14898527));
            }
        }

        public override XElement Save(string name)
        {
            // UseAccount, DatabaseName and AuthenticationType are always written; credentials of
            // inactive authentication types are not, so after a mode change and save, the old
            // secrets are gone from the XML.
            var res = base.Save(name);
            res.Add(
                XmlUtil.CreateAttribute(dw.alr(14898311), UseAccount),
                XmlUtil.CreateAttribute(dw.alr(14896349), DatabaseName),
                XmlUtil.CreateAttribute(dw.alr(14714818), AuthenticationType));
            if (UseAccount)
            {
                res.Add(XmlUtil.CreateAttribute(dw.alr(14900153), Account));
            }
            else
            {
                res.Add(XmlUtil.CreateAttribute(dw.alr(14800669), Host));
            }
            res.AddXmlTextSecurely(dw.alr(14749222), this.UserName, dw.alr(14898328));

            if (this.AuthenticationType == SnowflakeAuthenticationType.PasswordBased)
            {
                res.AddXmlTextSecurely(dw.alr(14749280), this.Password, dw.alr(14898371));
            }
            else if (AuthenticationType == SnowflakeAuthenticationType.PasswordBasedMfa)
            {
                res.AddXmlTextSecurely(dw.alr(14749280), this.Password, dw.alr(14898371));
            }
            else if (this.AuthenticationType == SnowflakeAuthenticationType.PrivateKey)
            {
                res.Add(XmlUtil.CreateAttribute(dw.alr(14719607), PrivateKeyFileName));
                if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
                {
                    res.AddXmlContentSecurely(dw.alr(14719568), this.PrivateKeyContent, dw.alr(14898478));
                    // PrivateKeyDate must have a value whenever PrivateKeyFileName is non-empty,
                    // because Value on an empty nullable throws InvalidOperationException.
                    res.Add(XmlUtil.CreateAttribute(dw.alr(14719635), this.PrivateKeyDate.Value.ToString(dw.alr(14789776))));
                }
                res.AddXmlTextSecurely(dw.alr(14898457), this.PrivateKeyPassphrase, dw.alr(14898548));
            }
            else if (this.AuthenticationType == SnowflakeAuthenticationType.ProgrammaticAccessToken)
            {
                res.AddXmlTextSecurely(dw.alr(14899301), this.AccessToken, dw.alr(14898527));
            }

            return res;
        }

        /// <summary>
        /// Copies every field regardless of the active authentication type; PrivateKeyContent is an
        /// array, so the clone shares the same byte array.
        /// </summary>
        public override DataConnectorBase Clone()
        {
            var res = base.Clone<SnowflakeDataConnector>();
            res.UseAccount = UseAccount;
            res.Host = Host;
            res.Account = Account;
            res.DatabaseName = DatabaseName;
            res.UserName = UserName;
            res.AuthenticationType = AuthenticationType;
            res.Password = Password;
            res.PrivateKeyFileName = PrivateKeyFileName;
            res.PrivateKeyContent = PrivateKeyContent;
            res.PrivateKeyDate = PrivateKeyDate;
            res.PrivateKeyPassphrase = PrivateKeyPassphrase;
            res.AccessToken = AccessToken;
            return res;
        }

        /// <summary>
        /// Passwords, key content, passphrase and access token are never compared, so two
        /// connections that differ only in secrets count as equal. Only the active one of Account
        /// or Host is compared, and for PrivateKey only the file name. Any object that is not a
        /// SnowflakeDataConnector gives false.
        /// </summary>
        public override bool AreConnectionSettingsEqual(object obj)
        {
            if (obj is SnowflakeDataConnector other)
            {
                bool res = Name == other.Name
                    && UseAccount == other.UseAccount
                    && DatabaseName == other.DatabaseName
                    && UserName == other.UserName
                    && AuthenticationType == other.AuthenticationType;
                if (res)
                {
                    if (UseAccount)
                    {
                        res = Account == other.Account;
                    }
                    else
                    {
                        res = Host == other.Host;
                    }
                }
                if (res && AuthenticationType == SnowflakeAuthenticationType.PrivateKey)
                {
                    res = PrivateKeyFileName == other.PrivateKeyFileName;
                }
                return res;
            }
            return false;
        }

        /// <summary>
        /// No credentials are listed; the database row appears only when a name is set.
        /// </summary>
        protected override void GenerateDocumentationOverride(Documentation.Subsection subsection)
        {
            var contextTable = new Documentation.Table(2);
            subsection.Items.Add(contextTable);
            contextTable.AddRow(dw.alr(14713487), dw.alr(14769767));
            if (UseAccount)
            {
                contextTable.AddRow(dw.alr(14900153), Account);
            }
            else
            {
                contextTable.AddRow(dw.alr(14800669), Host);
            }
            if (!string.IsNullOrEmpty(DatabaseName))
            {
                contextTable.AddRow(dw.alr(14764279), DatabaseName);
            }
            contextTable.AddRow(dw.alr(14728253), AuthenticationType.GetEnumDescription());
        }

        /// <summary>
        /// Null throws, whitespace gives an empty string, and a host without a dot is returned
        /// whole. Otherwise the text before the first dot is returned: "acct1.eu.example" gives
        /// "acct1".
        /// </summary>
        public static string GetAccountFromHost(string host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            if (string.IsNullOrWhiteSpace(host))
            {
                return string.Empty;
            }
            var i = host.IndexOf('.');
            if (i < 0)
            {
                return host;
            }
            return host.Substring(0, i);
        }

        /// <summary>
        /// The Uri constructor throws UriFormatException for text that is not an absolute URI.
        /// Hosts with the first prefix take the first two non-empty path segments joined by '-':
        /// path "/orgA/acct1/x" gives ("orgA-acct1", true). Hosts containing the second marker
        /// return the whole host with false.
        /// </summary>
        public static (string Account, bool IsOrganization) ParseUrl(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            var uri = new Uri(url);
            if (uri.Host.StartsWith(dw.alr(14898656)))
            {
                var p = uri.AbsolutePath.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
                // With fewer than two segments, the else-if branch is not tried; the method falls
                // through to the throw below.
                if (p.Length >= 2)
                {
                    return (p[0] + '-' + p[1], true);
                }
            }
            else if (uri.Host.Contains(dw.alr(14898680)))
            {
                return (uri.Host, false);
            }
            throw new UriFormatException(dw.alr(14898641));
        }
    }
}
