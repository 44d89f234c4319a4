/*
 * Holds the settings for a mail server that sends over SMTP and fetches over IMAP. These settings
 * are the server addresses, encryption modes, ports, login, optional domain, password, sender
 * choice and an attachment limit. Read fills them from attributes of an XElement, and Save writes
 * them back under the same attribute keys, so the two methods must change together. Clone copies
 * every field onto the instance made by the base class, and GenerateDocumentationOverride lays the
 * values out as a two-column table. Authorization is judged only from the stored login and
 * password, and deauthorizing changes nothing.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using static DirectStrings;

namespace Morph.CSContracts.DataConnectors
{
  [DisplayName("Email Server")]
  [DataConnectorClass(ClassName, "Email server connector", "", true)]
  [SystemAttribute(KnownSystem.IMAP, KnownSystem.SMTP)]
  [Topmost]
  [LogicOwner(CodeOwners.Andrew_Wellazo)]
  public class EmailDataConnector : DataConnectorBase, IAuthorizeableDataConnector, ISmtpDataConnector,
                                     IHasEmailCredentials, ICanSendEmail, IImapDataConnector, ICanFetchEmail, ICanModifyEmail
  {
    public const string ClassName = "Email";

    private EmailEncryption _smtpEncryption;
    private string _smtpServerAddress = string.Empty;
    /// <summary>
    /// Read passes the current port as its fallback, so 587 here (and 993 for IMAP) stays in place
    /// when the XML has no port attribute.
    /// </summary>
    private int _smtpPort = 587;

    private string _imapServerAddress = string.Empty;
    private EmailEncryption _imapEncryption;
    private int _imapPort = 993;

    private string _loginEmail = string.Empty;
    private string _domain = string.Empty;
    private string _password = string.Empty;

    /// <summary>
    /// When true, mail goes out as the login account; SenderEmail is read and saved only when this
    /// is false.
    /// </summary>
    private bool _isAccountSender = true;
    private string _senderEmail = string.Empty;

    /// <summary>
    /// Read falls back to the literal 20, not the current value, so a missing attribute resets any
    /// changed limit to 20.
    /// </summary>
    private int _maxAttachmentSize = 20;

    public EmailDataConnector()
    { }

    public string SmtpServerAddress
    {
      get { return this._smtpServerAddress; }
      set { this._smtpServerAddress = value; }
    }

    public EmailEncryption SmtpEncryption
    {
      get { return this._smtpEncryption; }
      set { this._smtpEncryption = value; }
    }

    public int SmtpPort
    {
      get { return this._smtpPort; }
      set { this._smtpPort = value; }
    }

    public string ImapServerAddress
    {
      get { return this._imapServerAddress; }
      set { this._imapServerAddress = value; }
    }

    public EmailEncryption ImapEncryption
    {
      get { return this._imapEncryption; }
      set { this._imapEncryption = value; }
    }

    public int ImapPort
    {
      get { return this._imapPort; }
      set { this._imapPort = value; }
    }

    public string LoginEmail
    {
      get { return this._loginEmail; }
      set { this._loginEmail = value; }
    }

    public string Domain
    {
      get { return this._domain; }
      set { this._domain = value; }
    }

    public string Password
    {
      get { return this._password; }
      set { this._password = value; }
    }

    public bool IsAccountSender
    {
      get { return this._isAccountSender; }
      set { this._isAccountSender = value; }
    }

    public string SenderEmail
    {
      get { return this._senderEmail; }
      set { this._senderEmail = value; }
    }

    public int MaxAttachmentSize
    {
      get { return this._maxAttachmentSize; }
      set { this._maxAttachmentSize = value; }
    }

    /// <summary>
    /// Virtual so that a subclass can report false; here it is fixed at true.
    /// </summary>
    public virtual bool MessageIdChangesAfterMove => true;

    /// <summary>
    /// Domain is included only when it has non-whitespace text, so a Domain of " " yields the
    /// two-argument credential built from login and password alone.
    /// </summary>
    public ICredentials GetNetworkCredential()
    {
      if (!string.IsNullOrWhiteSpace(this.Domain))
      {
        return new NetworkCredential(this.LoginEmail, this.Password, this.Domain);
      }
      
      return new NetworkCredential(this.LoginEmail, this.Password);
    }

    public override void Read(XElement data)
    {
      base.Read(data);
      this.SmtpServerAddress = XmlUtil.GetXAttributeValue(data, Direct_(14714540), true, false);
      // The enum and int getters take the current property value as fallback, so an absent
      // attribute leaves the field default unchanged.
      this.SmtpEncryption = XmlUtil.GetXAttributeEnumValue(data, Direct_(14722510), this.SmtpEncryption);
      this.SmtpPort = XmlUtil.GetXAttributeIntValue(data, Direct_(14722527), this.SmtpPort);
      this.MaxAttachmentSize = XmlUtil.GetXAttributeIntValue(data, Direct_(14722606), 20);

      this.ImapServerAddress = XmlUtil.GetXAttributeValue(data, Direct_(14722566), true, false);
      this.ImapEncryption = XmlUtil.GetXAttributeEnumValue(data, Direct_(14722590), this.ImapEncryption);
      this.ImapPort = XmlUtil.GetXAttributeIntValue(data, Direct_(14722675), this.ImapPort);

      this.LoginEmail = XmlUtil.GetXAttributeValue(data, Direct_(14714398), true, false);
      this.Domain = XmlUtil.GetXAttributeValue(data, Direct_(14722626), true, false);
      // The attribute key and second argument must match those passed to
      // EncryptXAttributeIfNotEmpty in Save, or a saved password will not read back.
      this.Password = XmlUtil.DecryptXAttributeValue(data, Direct_(14749280), Direct_(14722639));
      this.IsAccountSender = XmlUtil.GetXAttributeBoolValue(data, Direct_(14722746), true);

      // When the account itself is the sender, SenderEmail is not read and keeps whatever value it
      // already had.
      if (!this.IsAccountSender)
      {
        this.SenderEmail = XmlUtil.GetXAttributeValue(data, Direct_(14714458), true, false);
      }
    }

    public override XElement Save(string name)
    {
      XElement element = base.Save(name);

      // String settings go through AddStringAttributeIfNotEmpty, while encryption modes, ports,
      // the limit and the sender flag are always added through CreateAttribute.
      XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14714540), this.SmtpServerAddress, false);
      element.Add(XmlUtil.CreateAttribute(Direct_(14722510), this.SmtpEncryption),
        XmlUtil.CreateAttribute(Direct_(14722527), this.SmtpPort));
      element.Add(XmlUtil.CreateAttribute(Direct_(14722606), this.MaxAttachmentSize));

      XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14722566), this.ImapServerAddress, false);
      element.Add(XmlUtil.CreateAttribute(Direct_(14722590), this.ImapEncryption),
        XmlUtil.CreateAttribute(Direct_(14722675), this.ImapPort));

      XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14714398), this.LoginEmail, false);
      XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14722626), this.Domain, false);
      XmlUtil.EncryptXAttributeIfNotEmpty(element, Direct_(14749280), this.Password, Direct_(14722639));
      // The flag is always written, because Read uses it to decide whether to look for the sender
      // address.
      element.Add(XmlUtil.CreateAttribute(Direct_(14722746), this.IsAccountSender));

      if (!this.IsAccountSender)
      {
        XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14714458), this.SenderEmail, false);
      }

      return element;
    }

    public override DataConnectorBase Clone()
    {
      // The base call only supplies the new instance; every field of this class is copied by hand
      // below, so any new field needs its own line here.
      EmailDataConnector toReturn = base.Clone<EmailDataConnector>();
      toReturn.SmtpServerAddress = this.SmtpServerAddress;
      toReturn.SmtpEncryption = this.SmtpEncryption;
      toReturn.SmtpPort = this.SmtpPort;
      toReturn.MaxAttachmentSize = this.MaxAttachmentSize;

      toReturn.ImapServerAddress = this.ImapServerAddress;
      toReturn.ImapEncryption = this.ImapEncryption;
      toReturn.ImapPort = this.ImapPort;

      toReturn.LoginEmail = this.LoginEmail;
      toReturn.Domain = this.Domain;
      toReturn.Password = this.Password;
      toReturn.IsAccountSender = this.IsAccountSender;
      // SenderEmail is copied even when IsAccountSender is true, so the clone carries the same
      // hidden value.
      toReturn.SenderEmail = this.SenderEmail;
      return toReturn;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
      // Two columns: a label and its value.
      Documentation.Table table = new Documentation.Table(2);
      subsection.Items.Add(table);

      table.AddRow(Direct_(14713487), Direct_(14769767));

      // This test uses IsNullOrEmpty while GetNetworkCredential uses IsNullOrWhiteSpace, so a
      // whitespace-only domain is listed here but left out of the credential.
      if (!string.IsNullOrEmpty(Domain))
      {
        table.AddRow(Direct_(14722626), Domain);
      }
      
      table.AddRow(Direct_(14722704), LoginEmail);
      // Shows a fixed text when the account is the sender, otherwise the configured SenderEmail.
      table.AddRow(Direct_(14714604), IsAccountSender ? Direct_(14722790) : SenderEmail);

      table.AddRow(Direct_(14722752), ImapServerAddress);
      table.AddRow(Direct_(14722778), EnumUtil.GetEnumDescription(ImapEncryption));
      table.AddRow(Direct_(14722864), ImapPort.ToString());

      table.AddRow(Direct_(14722816), SmtpServerAddress);
      table.AddRow(Direct_(14722842), EnumUtil.GetEnumDescription(SmtpEncryption));
      table.AddRow(Direct_(14722928), SmtpPort.ToString());

      // For example, a limit of 20 renders as "20" followed by a fixed suffix, while 0 renders as
      // a separate fixed text.
      table.AddRow(Direct_(14722880), this.MaxAttachmentSize != 0
        ? $"{this.MaxAttachmentSize}{Direct_(14722910)}"
        : Direct_(14722984));
    }

    public virtual bool ShouldDeauthOnClone => false;

    public virtual Task<bool> IsAuthorizedAsync(CancellationToken token)
    {
      // No server is contacted: login "a@b" with an empty password returns false, and any two
      // non-whitespace values return true.
      if (!string.IsNullOrWhiteSpace(this.LoginEmail) && !string.IsNullOrWhiteSpace(this.Password))
      {
        return Task.FromResult(true);
      }

      return Task.FromResult(false);
    }

    public virtual Task DeauthorizeAsync(CancellationToken token)
    {
      // No state is held for authorization, so there is nothing to clear.
      return Task.CompletedTask;
    }
  }
}
