/*
 * Holds the settings of an SSH connection (target host and port, login, optional password and
 * private-key credentials, and an optional proxy) and moves them between these properties and an
 * XML element. Read and Save handle the password, private-key and proxy groups the same way: the
 * group's flag is written or read first, and the group's values are handled only while that flag
 * is true. Clone copies each property onto a new instance built by the base class. AuthVersion
 * condenses the credential-related values into one hash, and the documentation override renders
 * the non-secret settings as a two-column table.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("SSH")]
    [DataConnectorClass(ClassName, "SSH connector")]
    [SystemAttribute(KnownSystem.Ssh, KnownSystem.Scp, KnownSystem.Sftp)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class SshDataConnector : DataConnectorBase, IHasAuthVersion
    {
        public const string ClassName = "SSH";

        public SshDataConnector()
        {
            
        }

        private string _host = string.Empty;
        public string Host
        {
            get { return _host;  }
            set { _host = value; }
        }

        /// <summary>
        /// Starts at 22; Read passes the current value as its fallback, so this default is kept
        /// when the port attribute is absent.
        /// </summary>
        private int _port = 22;
        public int Port
        {
            get { return _port;  }
            set { _port = value; }
        }

        private bool _disableSshCommand = false;
        public bool DisableSshCommand
        {
            get { return _disableSshCommand; }
            set { _disableSshCommand = value; }
        }

        private bool _disableSessionPool = false;
        public bool DisableSessionPool
        {
            get { return _disableSessionPool; }
            set { _disableSessionPool = value; }
        }
        private string _login = string.Empty;
        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        /// <summary>
        /// Gates Password in Read, Save and AuthVersion: when false the password is neither read,
        /// written nor hashed, but the property keeps whatever value it already held.
        /// </summary>
        private bool _allowPassword = false;
        public bool AllowPassword
        {
            get { return _allowPassword; }
            set { _allowPassword = value; }
        }

        private string _password = string.Empty;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Gates the passphrase, file name, content and date group in Read, Save and AuthVersion,
        /// the same way AllowPassword gates Password.
        /// </summary>
        private bool _allowPrivateKey = false;
        public bool AllowPrivateKey
        {
            get { return _allowPrivateKey; }
            set { _allowPrivateKey = value; }
        }

        private string? _privateKeyPassphrase = string.Empty;
        public string? PrivateKeyPassphrase
        {
            get { return _privateKeyPassphrase;  }
            set { _privateKeyPassphrase = value;  }
        }

        /// <summary>
        /// A non-empty file name is what makes Read, Save and the documentation also handle
        /// PrivateKeyContent and PrivateKeyDate; with an empty name those two are skipped.
        /// </summary>
        private string _privateKeyFileName = string.Empty;
        public string? PrivateKeyFileName
        {
            get { return _privateKeyFileName; }
            set { _privateKeyFileName = value;  }
        }

        /// <summary>
        /// Raw key bytes. Clone assigns the same array reference to the copy, so changing the
        /// array's contents affects both instances.
        /// </summary>
        private byte[]? _privateKeyContent;
        public byte[]? PrivateKeyContent
        {
            get { return _privateKeyContent;  }
            set { _privateKeyContent = value; }
        }

        /// <summary>
        /// Read fills this together with PrivateKeyContent. Save and the documentation dereference
        /// it with ! whenever the private key is allowed and a file name is set, so it must hold a
        /// value in that state.
        /// </summary>
        private System.DateTime? _privateKeyDate;
        public System.DateTime? PrivateKeyDate
        {
            get { return _privateKeyDate;  }
            set { _privateKeyDate = value;  }
        }

        /// <summary>
        /// Gates the five proxy properties in Read, Save, AuthVersion and the documentation.
        /// </summary>
        private bool _useProxy = false;
        public bool UseProxy
        {
            get { return _useProxy;  }
            set { _useProxy = value; }
        }

        /// <summary>
        /// Starts as the enum's zero value; Read substitutes SshProxyType.None for a missing
        /// attribute, but only while UseProxy is true.
        /// </summary>
        private SshProxyType _proxyType;
        public SshProxyType ProxyType
        {
            get { return _proxyType; }
            set { _proxyType = value; }
        }

        private string _proxyHost = string.Empty;
        public string ProxyHost
        {
            get { return _proxyHost; }
            set { _proxyHost = value; }
        }

        /// <summary>
        /// Starts at 222 and, like Port, is kept as Read's fallback when the proxy port attribute
        /// is absent.
        /// </summary>
        private int _proxyPort = 222;
        public int ProxyPort
        {
            get { return _proxyPort; }
            set { _proxyPort = value; }
        }

        private string _proxyLogin = string.Empty;
        public string ProxyLogin
        {
            get { return _proxyLogin; }
            set { _proxyLogin = value; }
        }

        private string _proxyPassword = string.Empty;
        public string ProxyPassword
        {
            get { return _proxyPassword; }
            set { _proxyPassword = value; }
        }

        /// <summary>
        /// Passes eleven strings to the hash helper in a fixed order, with disabled groups
        /// contributing empty strings. For example, with UseProxy false the last five slots are
        /// empty, so editing ProxyHost leaves the hash unchanged until the proxy is enabled.
        /// DisableSshCommand, DisableSessionPool, PrivateKeyContent and PrivateKeyDate are not part
        /// of the input.
        /// </summary>
        public string AuthVersion 
        { 
            get 
            {
                return DataConnectorHelpers.ComputeAuthHash
                (
                    Host,
                    Port.ToString(),
                    Login,
                    AllowPassword ? Password : string.Empty,
                    AllowPrivateKey ? PrivateKeyFileName : string.Empty,
                    AllowPrivateKey ? PrivateKeyPassphrase : string.Empty,
                    UseProxy ? ProxyType.ToString() : string.Empty,
                    UseProxy ? ProxyHost : string.Empty,
                    UseProxy ? ProxyPort.ToString() : string.Empty,
                    UseProxy ? ProxyLogin : string.Empty,
                    UseProxy ? ProxyPassword : string.Empty
                );
            } 
        }

        /// <summary>
        /// Fills the properties from the attributes that Save writes. Values inside a disabled
        /// group are not read, so they keep what this instance already held.
        /// </summary>
        public override void Read(XElement data)
        {
            // The base class reads its own shared settings before the SSH-specific ones are
            // applied.
            base.Read(data);

            this.Host = XmlUtil.GetXAttributeValue(data, Consts_DataConnectorSSH.AttrName_Host, true);
            this.Port = XmlUtil.GetXAttributeIntValue(data, Consts_DataConnectorSSH.AttrName_Port, this.Port);
            this.DisableSshCommand = XmlUtil.GetXAttributeBoolValue(data, Consts_DataConnectorSSH.AttrName_DisableSshCommand, false);
            this.DisableSessionPool = XmlUtil.GetXAttributeBoolValue(data, Consts_DataConnectorSSH.AttrName_DisableSessionPool, false);
            this.Login = XmlUtil.GetXAttributeValue(data, Consts_DataConnectorSSH.AttrName_Login, true);
            this.AllowPassword = XmlUtil.GetXAttributeBoolValue(data, Consts_DataConnectorSSH.AttrName_AllowPassword, false);
            if (this.AllowPassword)
            {
                // Reads with the same pair of constants (an FTP-named one and an SSH-named one)
                // that Save writes with, which keeps the round trip symmetric.
                this.Password = XmlUtil.ReadLargeUnicodeString(data, Consts_DataConnectorFtp.AttrName_Password, Consts_DataConnectorSSH.AttrName_Password);
            }
            this.AllowPrivateKey = XmlUtil.GetXAttributeBoolValue(data, Consts_DataConnectorSSH.AttrName_AllowPrivateKey, false);
            if (this.AllowPrivateKey)
            {
                this.PrivateKeyPassphrase = XmlUtil.ReadLargeUnicodeString(data, Consts_DataConnectorFtp.AttrName_PrivateKeyPassphrase, Consts_DataConnectorSSH.AttrName_PrivateKeyPassphrase);
                // The file name is looked up only inside the private-key branch, and a non-empty
                // name decides whether the key bytes and date are read.
                this.PrivateKeyFileName = XmlUtil.GetXAttributeValue(data, Consts_DataConnectors.AttrName_FileName, true);
                if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
                {
                    this.PrivateKeyContent = XmlUtil.ReadByteArray(data, Consts_DataConnectors.AttrName_Value, Consts_DataConnectorSSH.AttrName_PrivateKeyContent);
                    this.PrivateKeyDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, Consts_DataConnectors.AttrName_Date);
                }
            }
            this.UseProxy = XmlUtil.GetXAttributeBoolValue(data, Consts_DataConnectors.AttrName_UseProxy, false);
            if (this.UseProxy)
            {
                // Falls back to None when the attribute is absent.
                this.ProxyType = XmlUtil.GetXAttributeEnumValue<SshProxyType>(data, Consts_DataConnectorSSH.AttrName_ProxyType, SshProxyType.None);
                this.ProxyHost = XmlUtil.GetXAttributeValue(data, Consts_DataConnectors.AttrName_ProxyHost, true);
                // As with Port, the current ProxyPort is the fallback when the attribute is
                // missing.
                this.ProxyPort = XmlUtil.GetXAttributeIntValue(data, Consts_DataConnectors.AttrName_ProxyPort, this.ProxyPort);
                this.ProxyLogin = XmlUtil.GetXAttributeValue(data, Consts_DataConnectors.AttrName_ProxyLogin, true);
                this.ProxyPassword = XmlUtil.ReadLargeUnicodeString(data, Consts_DataConnectors.AttrName_ProxyPassword, Consts_DataConnectorSSH.AttrName_ProxyPassword);
            }
        }

        /// <summary>
        /// Writes the flags unconditionally and each group's values only when its flag is set,
        /// mirroring the conditions in Read.
        /// </summary>
        public override XElement Save(string name)
        {
            // The base element is created first, and the SSH attributes are added onto it.
            XElement main = base.Save(name);

            main.Add
            (
                XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_Host, this.Host),
                XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_Port, this.Port),
                XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_DisableSshCommand, this.DisableSshCommand),
                XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_DisableSessionPool, this.DisableSessionPool)
            );
            main.Add(XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_Login, this.Login));
            main.Add(XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_AllowPassword, this.AllowPassword));
            if (this.AllowPassword)
            {
                // Uses the same FTP-named and SSH-named constants that Read uses for the password.
                XmlUtil.WriteLargeUnicodeString(main, Consts_DataConnectorFtp.AttrName_Password, this.Password, Consts_DataConnectorSSH.AttrName_Password);
            }
            main.Add(XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_AllowPrivateKey, this.AllowPrivateKey));
            if (this.AllowPrivateKey)
            {
                main.Add(XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_FileName, this.PrivateKeyFileName));
                XmlUtil.WriteLargeUnicodeString(main, Consts_DataConnectorFtp.AttrName_PrivateKeyPassphrase, this.PrivateKeyPassphrase, Consts_DataConnectorSSH.AttrName_PrivateKeyPassphrase);
                if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
                {
                    XmlUtil.WriteByteArray(main, Consts_DataConnectors.AttrName_Value, this.PrivateKeyContent, Consts_DataConnectorSSH.AttrName_PrivateKeyContent);
                    // The date is written in ContractsUtil.UniversalDateTimeFormat, and Read
                    // parses it back with GetXAttributeNullableDateTimeValue.
                    main.Add(XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_Date, this.PrivateKeyDate!.Value.ToString(ContractsUtil.UniversalDateTimeFormat)));
                }
            }
            main.Add(XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_UseProxy, this.UseProxy));
            if (this.UseProxy)
            {
                main.Add
                (
                    XmlUtil.CreateAttribute(Consts_DataConnectorSSH.AttrName_ProxyType, this.ProxyType),
                    XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_ProxyHost, this.ProxyHost),
                    XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_ProxyPort, this.ProxyPort)
                );
                // An empty proxy login produces no attribute at all, unlike the host and port
                // above.
                XmlUtil.AddStringAttributeIfNotEmpty(main, Consts_DataConnectors.AttrName_ProxyLogin, this.ProxyLogin);
                XmlUtil.WriteLargeUnicodeString(main, Consts_DataConnectors.AttrName_ProxyPassword, this.ProxyPassword, Consts_DataConnectorSSH.AttrName_ProxyPassword);
            }

            return main;
        }

        /// <summary>
        /// Copies every property, including the values inside disabled groups, so a clone keeps
        /// values that Save would not write.
        /// </summary>
        public override DataConnectorBase Clone()
        {
            // The base helper builds the SshDataConnector instance and copies the shared base
            // settings.
            var result = base.Clone<SshDataConnector>();
            result.Host = this.Host;
            result.Port = this.Port;
            result.DisableSshCommand = this.DisableSshCommand;
            result.DisableSessionPool = this.DisableSessionPool;
            result.Login = this.Login;
            result.AllowPassword = this.AllowPassword;
            result.Password = this.Password;
            result.AllowPrivateKey = this.AllowPrivateKey;
            result.PrivateKeyFileName = this.PrivateKeyFileName;
            result.PrivateKeyPassphrase = this.PrivateKeyPassphrase;
            result.PrivateKeyContent = this.PrivateKeyContent;
            result.PrivateKeyDate = this.PrivateKeyDate;
            result.UseProxy = this.UseProxy;
            result.ProxyType = this.ProxyType;
            result.ProxyHost = this.ProxyHost;
            result.ProxyPort = this.ProxyPort;
            result.ProxyLogin = this.ProxyLogin;
            result.ProxyPassword = this.ProxyPassword;
            return result;
        }

        /// <summary>
        /// Builds a property/value table. Passwords and the passphrase are never listed; only the
        /// flags that enable them are.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);
            table.AddRow(StringConstants.DocProp, StringConstants.DocValue);
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_Host, this.Host);
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_Port, this.Port.ToString());
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_DisableSshCommand, this.DisableSshCommand.BoolToYesNo());
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_DisableSessionPool, this.DisableSessionPool.BoolToYesNo());
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_Login, this.Login);
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_AllowPassword, this.AllowPassword.BoolToYesNo());
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_AllowPrivateKey, this.AllowPrivateKey.BoolToYesNo());
            // The key file name and date rows appear only when the private key is allowed and a
            // file name is set, the same condition under which Read and Save handle the key date.
            if (this.AllowPrivateKey && !string.IsNullOrEmpty(this.PrivateKeyFileName))
            {
                table.AddRow(Consts_DataConnectorSSH.AttrDoc_PrivateKeyFileName, this.PrivateKeyFileName);
                // Shows only the date part of the value, formatted by DateTime.ToString with the
                // current culture, so the time component appears as midnight.
                table.AddRow(Consts_DataConnectorSSH.AttrDoc_PrivateKeyDate, this.PrivateKeyDate!.Value.Date.ToString());
            }
            table.AddRow(Consts_DataConnectorSSH.AttrDoc_UseProxy, this.UseProxy.BoolToYesNo());
            if (this.UseProxy)
            {
                table.AddRow(Consts_DataConnectorSSH.AttrDoc_ProxyType, this.ProxyType.GetEnumDescription());
                table.AddRow(Consts_DataConnectorSSH.AttrDoc_ProxyHost, this.ProxyHost);
                table.AddRow(Consts_DataConnectorSSH.AttrDoc_ProxyPort, this.ProxyPort.ToString());
                // The proxy login row is added only when the login is non-empty, matching Save,
                // which omits an empty login.
                if (!string.IsNullOrEmpty(this.ProxyLogin))
                {
                    table.AddRow(Consts_DataConnectorSSH.AttrDoc_ProxyLogin, this.ProxyLogin);
                }
            }
        }
    }
}
