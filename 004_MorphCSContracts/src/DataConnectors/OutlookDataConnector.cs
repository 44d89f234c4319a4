/*
 * Sets up an email connector for Outlook.com accounts. The constructor fills in fixed SMTP and
 * IMAP servers, TLS encryption, ports and an attachment limit. Read and Save call BaseRead and
 * BaseSave and then handle only the account fields: login email, domain, the encrypted password
 * and the sender settings. A separate sender address is read and saved only when the account
 * itself is not the sender. Clone copies those same account fields.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

[DisplayName("Outlook.com (Hotmail, Live)")]
[DataConnectorClass("Email", "Outlook.com (Hotmail, Live) connector")]
[System(KnownSystem.Outlook)]
[LogicOwner(CodeOwners.Caltavel_Wellazo)]
public class OutlookDataConnector : EmailDataConnector
{
    public OutlookDataConnector()
    {
        //SMTP
        SmtpServerAddress = "smtp.office365.com";
        // SMTP on port 587 with TLS.
        SmtpEncryption = EmailEncryption.TLS;
        SmtpPort = 587;
        MaxAttachmentSize = 34;

        //IMAP
        ImapServerAddress = "outlook.office365.com";
        // IMAP on port 993 with TLS.
        ImapEncryption = EmailEncryption.TLS;
        ImapPort = 993;
    }

    public override void Read(XElement data)
    {
        BaseRead(data);

        LoginEmail = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.LoginEmail, true);
        Domain = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.Domain, true);

        // The password is stored encrypted and decrypted here; Save writes it back with the same
        // helper.
        Password = XmlUtil.GetXAttributeEncryptedStringValue(data, XmlAttrStrings.Password, false);

        IsAccountSender = XmlUtil.GetXAttributeBoolValue(data, XmlAttrStrings.IsAccountSender, true);
        // SenderEmail is read only when the account is not the sender; otherwise it keeps its
        // current value.
        if (IsAccountSender == false)
        {
            SenderEmail = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.SenderEmail, true);
        }
    }

    public override XElement Save(string name)
    {
        var element = BaseSave(name);

        element.AddStringAttributeIfNotEmpty(XmlAttrStrings.LoginEmail, LoginEmail);
        element.AddStringAttributeIfNotEmpty(XmlAttrStrings.Domain, Domain);

        XmlUtil.AddStringEncryptedAttribute(element, XmlAttrStrings.Password, Password, false);

        element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.IsAccountSender, IsAccountSender));
        if (IsAccountSender == false)
        {
            // Dropped when empty, and skipped entirely when the account itself sends.
            element.AddStringAttributeIfNotEmpty(XmlAttrStrings.SenderEmail, SenderEmail);
        }
        return element;
    }

    public override DataConnectorBase Clone()
    {
        var clone = Clone<OutlookDataConnector>();

        clone.LoginEmail = LoginEmail;
        clone.Domain = Domain;
        clone.Password = Password;
        clone.IsAccountSender = IsAccountSender;
        // Copied even when IsAccountSender is true, although Save would not persist it.
        clone.SenderEmail = SenderEmail;

        return clone;
    }
}
