/*
 * Holds the settings for a Microsoft Exchange connection, typed with the EWS managed API's
 * ExchangeVersion. These cover how the server is found, the server version, Windows or explicit
 * credentials, an optional custom mailbox and an attachment limit. Read and Save mirror each other
 * through three flag attributes that decide which other attributes are present.
 * AutoDetectServerAddress picks Email or ServerAddress, UseWindowsCredentials skips the user name
 * and password, and UseCustomMailbox decides whether Mailbox is stored. Clone copies every field
 * whatever the flags say, and the documentation table follows the same branches. Authorization is
 * judged locally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;
using Task = System.Threading.Tasks.Task;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using static DirectStrings;

namespace Morph.CSContracts.DataConnectors
{
  [DisplayName("Microsoft Exchange")]
  [DataConnectorClass(ClassName, "Email server connector", "", true)]
  [SystemAttribute(KnownSystem.Exchange)]
  [LogicOwner(CodeOwners.Andrew_Wellazo)]
  public class ExchangeDataConnector : DataConnectorBase, IAuthorizeableDataConnector, ICanSendEmail, ICanFetchEmail, ICanModifyEmail
  {
    //NOTE: the name of the data connector type
    public const string ClassName = "Email";

    private bool _autoDetectServerAddress;
    private string _serverAddress = string.Empty;
    
    private string _emailAddress = string.Empty;
    /// <summary>
    /// Read passes the current version as its fallback, so Exchange2013_SP1 applies when the XML
    /// has no version attribute.
    /// </summary>
    private ExchangeVersion _version = ExchangeVersion.Exchange2013_SP1;

    /// <summary>
    /// When false, UserName and Password are read, saved and listed in the documentation.
    /// </summary>
    private bool _useWindowsCredentials;
    private string _userName = string.Empty;
    private string _password = string.Empty;

    private bool _useCustomMailbox;
    /// <summary>
    /// Exposed as Mailbox; it is read and saved only while UseCustomMailbox is true.
    /// </summary>
    private string _windowsMailbox = string.Empty;

    private int _maxAttachmentSize = 20;

    public ExchangeDataConnector()
    { }

    public bool AutoDetectServerAddress
    {
      get { return this._autoDetectServerAddress; }
      set { this._autoDetectServerAddress = value; }
    }

    public string ServerAddress
    {
      get { return this._serverAddress; }
      set { this._serverAddress = value; }
    }

    public string Email
    {
      get { return this._emailAddress; }
      set { this._emailAddress = value; }
    }

    public ExchangeVersion Version
    {
      get { return this._version; }
      set { this._version = value; }
    }

    /// <summary>
    /// Virtual, and IsAuthorizedAsync reads it through this property, so an override changes the
    /// authorization result.
    /// </summary>
    public virtual bool UseWindowsCredentials
    {
      get { return this._useWindowsCredentials; }
      set { this._useWindowsCredentials = value; }
    }
    
    public string UserName
    {
      get { return this._userName; }
      set { this._userName = value; }
    }

    public string Password
    {
      get { return this._password; }
      set { this._password = value; }
    }

    public bool UseCustomMailbox
    {
      get { return this._useCustomMailbox; }
      set { this._useCustomMailbox = value; }
    }

    public string Mailbox
    {
      get { return this._windowsMailbox; }
      set { this._windowsMailbox = value; }
    }

    public int MaxAttachmentSize
    {
      get { return this._maxAttachmentSize; }
      set { this._maxAttachmentSize = value; }
    }

    /// <summary>
    /// Not virtual here, so the value is fixed at true for this type.
    /// </summary>
    public bool MessageIdChangesAfterMove => true;

    public override void Read(XElement data)
    {
      base.Read(data);
      this.AutoDetectServerAddress = XmlUtil.GetXAttributeBoolValue(data, Direct_(14723000), false);

      // Only one of Email or ServerAddress is read; the other keeps its previous value.
      if (this.AutoDetectServerAddress)
      {
        this.Email = XmlUtil.GetXAttributeValue(data, Direct_(14743394), true, false);
      }
      else
      {
        this.ServerAddress = XmlUtil.GetXAttributeValue(data, Direct_(14722966), true, false);
      }

      this.Version = XmlUtil.GetXAttributeEnumValue(data, Direct_(14684472), this.Version);
      this.UseWindowsCredentials = XmlUtil.GetXAttributeBoolValue(data, Direct_(14723050), false);

      // With Windows credentials, neither UserName nor Password is read, and both stay as they
      // were.
      if (!this.UseWindowsCredentials)
      {
        this.UserName = XmlUtil.GetXAttributeValue(data, Direct_(14749222), true, false);
        this.Password = XmlUtil.DecryptXAttributeValue(data, Direct_(14749280), Direct_(14723014));
      }

      this.UseCustomMailbox = XmlUtil.GetXAttributeBoolValue(data, Direct_(14727217), false);
      if (this.UseCustomMailbox)
      {
        this.Mailbox = XmlUtil.GetXAttributeValue(data, Direct_(14727176), true, false);
      }

      // The fallback is the literal 20 rather than the current value.
      this.MaxAttachmentSize = XmlUtil.GetXAttributeIntValue(data, Direct_(14722606), 20);
    }

    public override XElement Save(string name)
    {
      XElement element = base.Save(name);

      // The flags are always written, because Read needs them to choose which dependent attributes
      // to look for.
      element.Add(XmlUtil.CreateAttribute(Direct_(14723000), this.AutoDetectServerAddress),
        XmlUtil.CreateAttribute(Direct_(14684472), this.Version),
        XmlUtil.CreateAttribute(Direct_(14723050), this.UseWindowsCredentials)
      );
      if (this.AutoDetectServerAddress)
      {
        // CreateAttribute writes Email even when it is empty, unlike Mailbox, which goes through
        // AddStringAttributeIfNotEmpty.
        element.Add(XmlUtil.CreateAttribute(Direct_(14743394), this.Email));
      }
      else
      {
        element.Add(XmlUtil.CreateAttribute(Direct_(14722966), this.ServerAddress));
      }

      if (!this.UseWindowsCredentials)
      {
        element.Add(XmlUtil.CreateAttribute(Direct_(14749222), this.UserName));
        // The key and second argument must match the DecryptXAttributeValue call in Read for the
        // password to round-trip.
        XmlUtil.EncryptXAttributeIfNotEmpty(element, Direct_(14749280), this.Password, Direct_(14723014));
      }

      element.Add(XmlUtil.CreateAttribute(Direct_(14727217), this.UseCustomMailbox));
      if (this.UseCustomMailbox)
      {
        XmlUtil.AddStringAttributeIfNotEmpty(element, Direct_(14727176), this.Mailbox, false);
      }
      element.Add(XmlUtil.CreateAttribute(Direct_(14722606), this.MaxAttachmentSize));

      return element;
    }

    public override DataConnectorBase Clone()
    {
      // The base call supplies the instance; each field of this class must be copied by hand.
      ExchangeDataConnector toReturn = base.Clone<ExchangeDataConnector>();
      toReturn.AutoDetectServerAddress = this.AutoDetectServerAddress;
      toReturn.Version = this.Version;
      toReturn.UseWindowsCredentials = this.UseWindowsCredentials;

      // Values hidden by the flags are still copied, so they reappear on the clone if a flag is
      // later flipped.
      toReturn.Email = this.Email;
      toReturn.ServerAddress = this.ServerAddress;
      toReturn.UserName = this.UserName;
      toReturn.Password = this.Password;
      toReturn.UseCustomMailbox = this.UseCustomMailbox;
      toReturn.Mailbox = this.Mailbox;
      toReturn.MaxAttachmentSize = this.MaxAttachmentSize;

      return toReturn;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
      Documentation.Table table = new Documentation.Table(2);
      subsection.Items.Add(table);

      table.AddRow(Direct_(14713487), Direct_(14769767));

      // Flags are shown through ContractsUtil.BoolToYesNo rather than as raw booleans.
      table.AddRow(Direct_(14727190), ContractsUtil.BoolToYesNo(this.AutoDetectServerAddress));
      if (this.AutoDetectServerAddress)
      {
        table.AddRow(Direct_(14743394), this.Email);
      }
      else
      {
        table.AddRow(Direct_(14727283), this.ServerAddress);
      }

      table.AddRow(Direct_(14684472), EnumUtil.GetEnumDescription(this.Version));

      table.AddRow(Direct_(14727236), ContractsUtil.BoolToYesNo(this.UseWindowsCredentials));

      if (!this.UseWindowsCredentials)
      {
        table.AddRow(Direct_(14727330), this.UserName);
        // The password row shows a fixed text, never the stored Password.
        table.AddRow(Direct_(14749280), Direct_(14727349));
      }

      // A fixed text stands in for the mailbox when no custom mailbox is set.
      table.AddRow(Direct_(14727176), this.UseCustomMailbox
        ? this.Mailbox
        : Direct_(14727301));

      // A non-zero limit prints the number plus a suffix, and 0 prints a separate fixed text.
      table.AddRow(Direct_(14722880), this.MaxAttachmentSize != 0
        ? $"{this.MaxAttachmentSize}{Direct_(14722910)}"
        : Direct_(14722984));
    }

    public virtual bool ShouldDeauthOnClone => false;

    /// <summary>
    /// Returns true when Windows credentials are used, or when both UserName and Password are
    /// non-whitespace. No request is sent to Exchange.
    /// </summary>
    public virtual Task<bool> IsAuthorizedAsync(CancellationToken token)
    {
      // For example, UseWindowsCredentials true with an empty UserName still returns true.
      if (this.UseWindowsCredentials
        || (!string.IsNullOrWhiteSpace(this.UserName) && !string.IsNullOrWhiteSpace(this.Password)))
      {
        return Task.FromResult(true);
      }

      return Task.FromResult(false);
    }

    public virtual Task DeauthorizeAsync(CancellationToken token)
    {
      // No session state is kept, so this returns a completed task without doing anything.
      return Task.CompletedTask;
    }
  }
}
