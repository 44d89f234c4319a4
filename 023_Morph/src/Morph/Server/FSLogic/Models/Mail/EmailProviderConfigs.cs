using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using ExchangeVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// No provider: e-mail sending is turned off.
    /// </summary>
    [Serializable]
    public sealed class NoneProviderConfig : EmailProviderConfigBase
    {
        public NoneProviderConfig() : base(ProviderConfigType.None)
        {
        }

        public override string ProviderName => "None";

        public override XElement ToXml() => NewProviderElement();
    }

    /// <summary>
    /// The account an Exchange server is reached with: the server's own (default) credentials, or
    /// an account and its password (an F# union).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class MSExchangeCredentials
    {
        private static readonly MSExchangeCredentials defaultCredentials = new _DefaultCredentials();

        private MSExchangeCredentials()
        {
        }

        public static MSExchangeCredentials DefaultCredentials => defaultCredentials;

        public static MSExchangeCredentials NewCredentials(string account, string password) => new Credentials(account, password);

        public bool IsDefaultCredentials => this is _DefaultCredentials;

        public bool IsCredentials => this is Credentials;

        [Serializable]
        internal sealed class _DefaultCredentials : MSExchangeCredentials
        {
        }

        [Serializable]
        public sealed class Credentials : MSExchangeCredentials
        {
            internal Credentials(string account, string password)
            {
                this.account = account;
                this.password = password;
            }

#pragma warning disable IDE1006
            public string account { get; }

            public string password { get; }
#pragma warning restore IDE1006
        }
    }

    /// <summary>
    /// Sends through an Exchange server (EWS) at the given URL.
    /// </summary>
    [Serializable]
    public sealed class MSExchangeProviderConfig : EmailProviderConfigBase
    {
        public MSExchangeProviderConfig(string url, ExchangeVersion exchangeVersion, MSExchangeCredentials credentials)
            : base(ProviderConfigType.MSExchange)
        {
            Url = url;
            ExchangeVersion = exchangeVersion;
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        public string Url { get; }

        public ExchangeVersion ExchangeVersion { get; }

        public MSExchangeCredentials Credentials { get; private set; }

        public override string ProviderName => "MS Exchange";

        /// <summary>
        /// A form sends no password when it is left unchanged: for the same account the stored one
        /// is taken over. A password that was sent, or another account, keeps what this config has.
        /// </summary>
        public void TryInjectPassword(MSExchangeProviderConfig persisted)
        {
            if (persisted == null) throw new ArgumentNullException(nameof(persisted));

            if (Credentials is MSExchangeCredentials.Credentials current
                && string.IsNullOrEmpty(current.password)
                && persisted.Credentials is MSExchangeCredentials.Credentials stored
                && string.Equals(current.account, stored.account, StringComparison.OrdinalIgnoreCase))
            {
                Credentials = MSExchangeCredentials.NewCredentials(current.account, stored.password);
            }
        }

        public override XElement ToXml()
        {
            var element = NewProviderElement();
            element.Add(new XElement("Url", Url), new XElement("ExchangeVersion", ExchangeVersion.ToString()));
            switch (Credentials)
            {
                case MSExchangeCredentials.Credentials c:
                    element.Add(new XElement("Credentials", new XAttribute("Type", "Account"),
                        new XElement("Account", c.account),
                        new XElement("Password", ProtectPassword(c.password))));
                    break;
                default:
                    element.Add(new XElement("Credentials", new XAttribute("Type", "Default")));
                    break;
            }
            return element;
        }

        internal static MSExchangeProviderConfig FromXml(XElement element)
        {
            var credentialsNode = element.Element("Credentials");
            var credentials = credentialsNode != null && (string)credentialsNode.Attribute("Type") == "Account"
                ? MSExchangeCredentials.NewCredentials((string)credentialsNode.Element("Account") ?? string.Empty,
                    UnprotectPassword((string)credentialsNode.Element("Password")))
                : MSExchangeCredentials.DefaultCredentials;
            return new MSExchangeProviderConfig(
                (string)element.Element("Url") ?? string.Empty,
                Enum.Parse<ExchangeVersion>((string)element.Element("ExchangeVersion")),
                credentials);
        }
    }

    /// <summary>
    /// The account an SMTP server is logged in with.
    /// </summary>
    [Serializable]
    public sealed class EmailServerCredentials
    {
        public EmailServerCredentials(string account, string domain, string password)
        {
            Account = account;
            Domain = domain;
            Password = password;
        }

        public string Account { get; }

        public string Domain { get; }

        public string Password { get; }
    }

    /// <summary>
    /// The address messages are sent from: the account's own, or another one (an F# union).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class SendersEmail
    {
        private static readonly SendersEmail sameAsAccount = new _SameAsAccount();

        private SendersEmail()
        {
        }

        public static SendersEmail SameAsAccount => sameAsAccount;

        public static SendersEmail NewOther(string email) => new Other(email);

        public bool IsSameAsAccount => this is _SameAsAccount;

        public bool IsOther => this is Other;

        [Serializable]
        internal sealed class _SameAsAccount : SendersEmail
        {
        }

        [Serializable]
        public sealed class Other : SendersEmail
        {
            internal Other(string email)
            {
                this.email = email;
            }

#pragma warning disable IDE1006
            public string email { get; }
#pragma warning restore IDE1006
        }
    }

    /// <summary>
    /// Whether the connection to the mail server is encrypted (an F# union of two cases).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class EmailEndpointEncryption
    {
        private static readonly EmailEndpointEncryption none = new EmailEndpointEncryption(0);
        private static readonly EmailEndpointEncryption secure = new EmailEndpointEncryption(1);

        private EmailEndpointEncryption(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static EmailEndpointEncryption None => none;

        public static EmailEndpointEncryption Secure => secure;

        public bool IsNone => Tag == 0;

        public bool IsSecure => Tag == 1;

        public override bool Equals(object obj) => obj is EmailEndpointEncryption other && other.Tag == Tag;

        public override int GetHashCode() => Tag;

        public override string ToString() => IsSecure ? "Secure" : "None";
    }

    /// <summary>
    /// A mail server's host, port and encryption.
    /// </summary>
    [Serializable]
    public sealed class EmailEndpoint
    {
        public EmailEndpoint(string serverAddress, EmailEndpointEncryption encryption, int port)
        {
            ServerAddress = serverAddress;
            Encryption = encryption ?? throw new ArgumentNullException(nameof(encryption));
            Port = port;
        }

        public string ServerAddress { get; }

        public EmailEndpointEncryption Encryption { get; }

        public int Port { get; }
    }

    /// <summary>
    /// Sends through an SMTP server.
    /// </summary>
    [Serializable]
    public sealed class SmtpEmailProviderConfig : EmailProviderConfigBase
    {
        public SmtpEmailProviderConfig(EmailServerCredentials credentials, SendersEmail sendersEmail, EmailEndpoint smtp)
            : base(ProviderConfigType.Smtp)
        {
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            SendersEmail = sendersEmail ?? throw new ArgumentNullException(nameof(sendersEmail));
            SMTP = smtp ?? throw new ArgumentNullException(nameof(smtp));
        }

        public EmailServerCredentials Credentials { get; private set; }

        public SendersEmail SendersEmail { get; }

        public EmailEndpoint SMTP { get; }

        public override string ProviderName => "SMTP";

        /// <summary>
        /// A form sends no password when it is left unchanged: for the same account the stored one
        /// is taken over. A password that was sent, or another account, keeps what this config has.
        /// </summary>
        public void TryInjectPassword(SmtpEmailProviderConfig persisted)
        {
            if (persisted == null) throw new ArgumentNullException(nameof(persisted));

            if (string.IsNullOrEmpty(Credentials.Password)
                && string.Equals(Credentials.Account, persisted.Credentials.Account, StringComparison.OrdinalIgnoreCase))
            {
                Credentials = new EmailServerCredentials(Credentials.Account, Credentials.Domain, persisted.Credentials.Password);
            }
        }

        public override XElement ToXml()
        {
            var element = NewProviderElement();
            element.Add(
                new XElement("Host", SMTP.ServerAddress),
                new XElement("Port", SMTP.Port.ToString(CultureInfo.InvariantCulture)),
                new XElement("Encryption", SMTP.Encryption.ToString()),
                new XElement("Account", Credentials.Account),
                new XElement("Domain", Credentials.Domain),
                new XElement("Password", ProtectPassword(Credentials.Password)));
            element.Add(SendersEmail is SendersEmail.Other other
                ? new XElement("SendersEmail", new XAttribute("Type", "Other"), other.email)
                : new XElement("SendersEmail", new XAttribute("Type", "SameAsAccount")));
            return element;
        }

        internal static SmtpEmailProviderConfig FromXml(XElement element)
        {
            var sendersNode = element.Element("SendersEmail");
            var sendersEmail = sendersNode != null && (string)sendersNode.Attribute("Type") == "Other"
                ? SendersEmail.NewOther(sendersNode.Value)
                : SendersEmail.SameAsAccount;
            var encryption = (string)element.Element("Encryption") == "Secure" ? EmailEndpointEncryption.Secure : EmailEndpointEncryption.None;
            return new SmtpEmailProviderConfig(
                new EmailServerCredentials(
                    (string)element.Element("Account") ?? string.Empty,
                    (string)element.Element("Domain") ?? string.Empty,
                    UnprotectPassword((string)element.Element("Password"))),
                sendersEmail,
                new EmailEndpoint(
                    (string)element.Element("Host") ?? string.Empty,
                    encryption,
                    int.Parse((string)element.Element("Port") ?? "0", CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// Sends through a data connector imported into the server: the connector's id and the UTC time
    /// it was imported at, both None while no connector is chosen.
    /// </summary>
    [Serializable]
    public sealed class ImportedConnectorProviderConfig : EmailProviderConfigBase
    {
        public ImportedConnectorProviderConfig(FSharpOption<Guid> connectorId, FSharpOption<DateTime> importedAt)
            : base(ProviderConfigType.ImportedConnector)
        {
            ConnectorId = connectorId;
            ImportedAt = importedAt;
        }

        public FSharpOption<Guid> ConnectorId { get; }

        public FSharpOption<DateTime> ImportedAt { get; }

        public override string ProviderName => "Imported connector";

        public override XElement ToXml()
        {
            var element = NewProviderElement();
            if (ConnectorId != null) element.Add(new XElement("ConnectorId", ConnectorId.Value.ToString()));
            if (ImportedAt != null) element.Add(new XElement("ImportedAt", XmlConvert.ToString(ImportedAt.Value, XmlDateTimeSerializationMode.RoundtripKind)));
            return element;
        }

        internal static ImportedConnectorProviderConfig FromXml(XElement element)
        {
            var connectorId = (string)element.Element("ConnectorId");
            var importedAt = (string)element.Element("ImportedAt");
            return new ImportedConnectorProviderConfig(
                string.IsNullOrEmpty(connectorId) ? null : FSharpOption<Guid>.Some(Guid.Parse(connectorId)),
                string.IsNullOrEmpty(importedAt) ? null : FSharpOption<DateTime>.Some(XmlConvert.ToDateTime(importedAt, XmlDateTimeSerializationMode.RoundtripKind)));
        }
    }
}
