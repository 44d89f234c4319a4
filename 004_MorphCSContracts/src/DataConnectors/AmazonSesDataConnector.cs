/*
 * Holds the SMTP login settings for sending email through Amazon SES. Only login email, password,
 * sender email and server address are editable. Read, Save and Clone handle exactly those four
 * fields, and the password goes through the protected-attribute helpers. Encryption, port and
 * attachment size are read-only values fixed by their initializers. Authorization is judged
 * locally: the connector counts as authorized whenever both login and password are non-blank, and
 * deauthorizing does nothing.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System.Net;
using System.Xml.Linq;
using static Morph.CSContracts.Util.XmlUtil;

namespace Morph.CSContracts.DataConnectors
{

    [DisplayName("Amazon SES")]
    [DataConnectorClass(AmazonSesDataConnector.ClassName, "Amazon SES connector", "", true)]
    [SystemAttribute(KnownSystem.AwsSES)]
    [LogicOwner(CodeOwners.Andrew_Rybka)]
    public class AmazonSesDataConnector : DataConnectorBase, IAuthorizeableDataConnector, ISmtpDataConnector, IHasEmailCredentials, ICanSendEmail
    {
        public const string ClassName = "Email";

        private readonly string m_Domain;        
        private readonly bool m_IsAccountSender;
        private string m_SenderEmail;
        private string m_SmtpServerAddress = string.Empty;
        /// <summary>
        /// TLS and port 587 are readonly and are never read from or written to XML, so every
        /// instance uses them.
        /// </summary>
        private readonly EmailEncryption m_SmtpEncryption = EmailEncryption.TLS;
        private readonly int m_SmtpPort = 587;
        private string m_LoginEmail = string.Empty;
        private string m_Password = string.Empty;
        /// <summary>
        /// This readonly value is exposed by MaxAttachmentSize and is not persisted or cloned.
        /// </summary>
        private readonly int m_MaxAttachmentSize = 10;

        public AmazonSesDataConnector() : base()
        {
        }

        public string SmtpServerAddress
        {
            get
            {
                return m_SmtpServerAddress;
            }
            set
            {
                m_SmtpServerAddress = value;
            }
        }

        public EmailEncryption SmtpEncryption => m_SmtpEncryption;

        public int SmtpPort => m_SmtpPort;

        public string LoginEmail
        {
            get
            {
                return m_LoginEmail;
            }
            set
            {
                m_LoginEmail = value;
            }
        }

        public string Domain => m_Domain;

        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }

        public bool IsAccountSender => m_IsAccountSender;

        /// <summary>
        /// SenderEmail
        /// </summary>
        public string SenderEmail
        {
            get { return m_SenderEmail; }
            set { m_SenderEmail = value; }
        }

        public int MaxAttachmentSize => m_MaxAttachmentSize;

        /// <summary>
        /// A new NetworkCredential is built from the current login and password on each call, so
        /// credentials fetched earlier do not follow later edits.
        /// </summary>
        public ICredentials GetNetworkCredential()
        {
            return new NetworkCredential(LoginEmail, Password);
        }

        public override void Read(XElement data)
        {
            // The shared settings go through BaseRead, and then the four SES fields are loaded.
            BaseRead(data);
            LoginEmail = GetXAttributeValue(data, Cs.g21651, true, false);
            // The password is the only value read through the protected helper, with Cs.g21656 as
            // the extra argument.
            Password = GetProtectedXAttributeValue(data, Cs.g21660, Cs.g21656);
            SenderEmail = GetXAttributeValue(data, Cs.g21655, true, false);
            SmtpServerAddress = GetXAttributeValue(data, Cs.g21649, true, false);
        }

        public override XElement Save(string name)
        {
            // This mirrors Read. Plain values are written only when they are non-empty, and the
            // password goes through AddProtectedAttribute.
            XElement element = BaseSave(name);

            AddStringAttributeIfNotEmpty(element, Cs.g21651, LoginEmail);
            AddProtectedAttribute(element, Cs.g21660, Password, Cs.g21656);
            AddStringAttributeIfNotEmpty(element, Cs.g21655, SenderEmail);
            AddStringAttributeIfNotEmpty(element, Cs.g21649, SmtpServerAddress);

            return element;
        }

        public override DataConnectorBase Clone()
        {
            // The clone receives the same four fields that Save persists, including the password.
            AmazonSesDataConnector resultBase = base.Clone<AmazonSesDataConnector>();
            resultBase.LoginEmail = LoginEmail;
            resultBase.Password = Password;
            resultBase.SenderEmail = SenderEmail;
            resultBase.SmtpServerAddress = SmtpServerAddress;
            return resultBase;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            Documentation.Table configurationTable = new(2);

            subsection.Items.Add(configurationTable);

            // The first row is a fixed pair of Cs constants. The password is never listed, and the
            // sender appears only when it is set.
            configurationTable.AddRow(Cs.g10173, Cs.g10177);
            configurationTable.AddRow(Cs.g21659, LoginEmail);
            configurationTable.AddRow(Cs.g21652, SmtpServerAddress);
            if (!string.IsNullOrEmpty(SenderEmail))
            {
                configurationTable.AddRow(Cs.g21704, SenderEmail);
            }
        }

        #region IAutorhizeableDataConnector
        /// <summary>
        /// This returns false. Because Clone copies Password, a clone reports authorized exactly
        /// when its source does.
        /// </summary>
        public virtual bool ShouldDeauthOnClone => false;


        public virtual Task<bool> IsAuthorizedAsync(CancellationToken token)
        {
            return string.IsNullOrWhiteSpace(LoginEmail) || string.IsNullOrWhiteSpace(Password) ? Task.FromResult(false) : Task.FromResult(true);
        }

        public virtual Task DeauthorizeAsync(CancellationToken token)
        {
            // This is a no-op, so LoginEmail and Password stay set and IsAuthorizedAsync keeps
            // returning the same result afterwards.
            return Task.CompletedTask;
        }
        #endregion

    }
}
