/*
 * Configures a Teradata database connection and turns it into a TdConnectionStringBuilder for the
 * ADO.NET provider that GetFactory returns. The selected TeradataAuthenticationType decides which
 * of user name, password, authentication string and token are used. Read and Save consult the
 * static Has* helpers so that only the fields of the active type are loaded or written, and the
 * Is*Required helpers mark the subset that must be filled. BuildConnectionStringBuilder applies
 * the type-specific credentials first, then the server, session mode and character set, then
 * custom properties.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using System;
using System.Data.Common;
using System.Xml.Linq;
using Teradata.Client.Provider;

namespace Morph.CSContracts.DataConnectors;

[SystemAttribute(KnownSystem.Teradata)]
[DisplayName("Teradata")]
public class TeradataDataConnector : DbDataConnectorBase
{
    private string serverUrl = string.Empty;
    private TeradataAuthenticationType authenticationType;
    private string userName = string.Empty;
    private string password = string.Empty;
    private string authenticationString = string.Empty;
    private bool authenticationStringEncrypted;
    private string token = string.Empty;

    public TeradataDataConnector()
    {
    }

    public string ServerUrl
    {
        get { return serverUrl; }
        set { serverUrl = value; }
    }

    public TeradataAuthenticationType AuthenticationType
    {
        get { return authenticationType; }
        set { authenticationType = value; }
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

    public string AuthenticationString
    {
        get { return authenticationString; }
        set {  authenticationString = value; }
    }

    public bool AuthenticationStringEncrypted
    {
        get { return authenticationStringEncrypted; }
        set { authenticationStringEncrypted = value; }
    }

    public string Token
    {
        get { return token; }
        set { token = value; }
    }

    public override string GetConnectionString()
    {
        // A new builder is made on every call, so property changes show up in the next connection
        // string.
        return BuildConnectionStringBuilder().ToString();
    }

    public string GetConfiguredSessionMode()
    {
        // Runs the same build as GetConnectionString and reads SessionMode back after custom
        // properties have been added.
        return BuildConnectionStringBuilder().SessionMode;
    }

    private TdConnectionStringBuilder BuildConnectionStringBuilder()
    {
        TdConnectionStringBuilder ret = new()
        {
        };
        // Td2 and Spnego always pass the user name and password, even when empty. Ldap always
        // passes the user name but adds the password and authentication string only when
        // non-empty, and Tdnego treats all three as optional. IntegratedSecurity sets only the
        // flag, with no mechanism name, and ExternalBrowser sets only the mechanism.
        switch (AuthenticationType)
        {
            case TeradataAuthenticationType.Td2:
                ret.AuthenticationMechanism = "Td2";
                ret.UserId = UserName;
                ret.Password = Password;
                break;
            case TeradataAuthenticationType.IntegratedSecurity:
                ret.IntegratedSecurity = true;
                break;
            case TeradataAuthenticationType.Spnego:
                ret.AuthenticationMechanism = "Spnego";
                ret.UserId = UserName;
                ret.Password = Password;
                break;
            case TeradataAuthenticationType.Ldap:
                ret.AuthenticationMechanism = "Ldap";
                ret.UserId = UserName;
                if (!string.IsNullOrEmpty(Password))
                {
                    ret.Password = Password;
                }
                if (!string.IsNullOrEmpty(AuthenticationString))
                {
                    ret.AuthenticationString = AuthenticationString;
                }
                break;
            case TeradataAuthenticationType.Tdnego:
                ret.AuthenticationMechanism = "Tdnego";
                if (!string.IsNullOrEmpty(UserName))
                {
                    ret.UserId = UserName;
                }
                if (!string.IsNullOrEmpty(Password))
                {
                    ret.Password = Password;
                }
                if (!string.IsNullOrEmpty(AuthenticationString))
                {
                    ret.AuthenticationString = AuthenticationString;
                }
                break;
            case TeradataAuthenticationType.ExternalBrowser:
                ret.AuthenticationMechanism = "BROWSER";
                break;
            case TeradataAuthenticationType.Jwt:
                ret.AuthenticationMechanism = "JWT";
                // For example, a Token of "abc" yields "jwt_token=abc"; an empty Token still
                // produces "jwt_token=".
                ret.AuthenticationString = $"jwt_token={Token}";
                break;
            default:
                // An enum value with no case stops the build here, so neither GetConnectionString
                // nor GetConfiguredSessionMode returns a result for it.
                throw new UnsupportedEnumValueException(AuthenticationType);
        }

        ret.DataSource = ServerUrl;
        
        // To overcome the following error: Teradata.Client.Provider.TdException: [HY000] [Teradata][.NETDP](100057) An unexpected network error has occurred.
        // ADO say that the default value for SessionMode is Default, which actually connects in ANSI mode, see https://github.com/Teradata/adonetdriver/blob/7f748cb86fd2d8e5316dce63390dc3626ce65a9e/source/Data/TdConnectionStringBuilder.cs#L376, https://stackoverflow.com/questions/64702671/change-tmode-on-teradata-driver
        ret.SessionMode = "ANSI";
        ret.SessionCharacterSet = "UTF8";

        // Custom properties are added after all the fixed settings above, as the last step before
        // the builder is returned.
        AddCustomPropertiesToBuilder(ret);

        return ret;
    }

    public override DbProviderFactory GetFactory()
    {
        return TdFactory.Instance;
    }

    public override void Read(XElement data)
    {
        base.Read(data);
        ServerUrl = data.GetXAttributeValue("serverUrl");
        // A missing attribute falls back to Td2.
        AuthenticationType = data.GetXAttributeEnumValue("authenticationType", defaultValue: TeradataAuthenticationType.Td2);
        // Fields are read only when the current type uses them; fields that do not apply keep
        // their existing values.
        if (HasUserName(AuthenticationType))
        {
            UserName = data.GetXAttributeValue("userName");
        }
        if (HasPassword(AuthenticationType))
        {
            Password = data.lsd("password", "XmlMorph:EncrSvc");
        }
        if (HasAuthenticationString(AuthenticationType))
        {
            // Both stored forms are accepted: when the flag is true the value goes through lsd,
            // otherwise the plain attribute is used.
            var encrypted = data.GetXAttributeBoolValue("authenticationStringEncrypted", false);
            AuthenticationString = encrypted
                ? data.lsd("authenticationString", "XmlMorph:ConxSecSvc")
                : data.GetXAttributeValue("authenticationString");
        }
        if (HasToken(AuthenticationType))
        {
            Token = data.lsd("token", "XmlMorph:ConxSecSvc");
        }
    }

    public override XElement Save(string name)
    {
        XElement ret = base.Save(name);
        ret.AddStringAttributeIfNotEmpty("serverUrl", ServerUrl);
        // Unlike serverUrl, this attribute is written every time, so Read does not fall back to
        // the Td2 default for connectors saved here.
        ret.Add(XmlUtil.CreateAttribute("authenticationType", AuthenticationType));
        if (HasUserName(AuthenticationType))
        {
            ret.AddStringAttributeIfNotEmpty("userName", UserName);
        }
        if (HasPassword(AuthenticationType))
        {
            ret.lsd("password", Password, "XmlMorph:EncrSvc");
        }
        // An empty authentication string is not written. A non-empty one is always stored through
        // lsd and flagged as encrypted, so a value loaded in plain form is saved back in the
        // encrypted form.
        if (HasAuthenticationString(AuthenticationType) && !string.IsNullOrEmpty(AuthenticationString))
        {
            ret.lsd("authenticationString", AuthenticationString, "XmlMorph:ConxSecSvc");
            ret.AddAttribute("authenticationStringEncrypted", true);
        }
        if (HasToken(AuthenticationType))
        {
            ret.lsd("token", Token, "XmlMorph:ConxSecSvc");
        }
        return ret;
    }

    public override DataConnectorBase Clone()
    {
        // Copies the server, type and credential values onto the base clone, including credentials
        // the current type does not use.
        TeradataDataConnector ret = Clone<TeradataDataConnector>();
        ret.ServerUrl = ServerUrl;
        ret.AuthenticationType = AuthenticationType;
        ret.UserName = UserName;
        ret.Password = Password;
        ret.AuthenticationString = AuthenticationString;
        ret.Token = Token;
        return ret;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        Documentation.Table table = new(2);
        subsection.Items.Add(table);
        table.AddRow("Connection name", Name);
        table.AddRow("Server URL", ServerUrl);
        table.AddRow("Authentication Type", AuthenticationType.GetEnumDescription());
        if (HasUserName(AuthenticationType))
        {
            table.AddRow("User name", UserName);
        }
        if (HasAuthenticationString(AuthenticationType) && !string.IsNullOrEmpty(AuthenticationString))
        {
            // The value itself is masked; the row only shows that an authentication string is set,
            // and the password and token get no row.
            table.AddRow("Authentication String", "-encrypted-");
        }
    }

    /// <summary>
    /// Tdnego appears here but not in IsUserNameRequired: its user name is stored when given but
    /// may be empty, which matches the optional UserId in the builder.
    /// </summary>
    public static bool HasUserName(TeradataAuthenticationType authenticationType)
    {
        return authenticationType.IsOneOf(
            TeradataAuthenticationType.Td2,
            TeradataAuthenticationType.Spnego,
            TeradataAuthenticationType.Ldap,
            TeradataAuthenticationType.Tdnego);
    }

    public static bool IsUserNameRequired(TeradataAuthenticationType authenticationType)
    {
        return authenticationType.IsOneOf(
            TeradataAuthenticationType.Td2,
            TeradataAuthenticationType.Spnego,
            TeradataAuthenticationType.Ldap);
    }

    /// <summary>
    /// All four types that accept a password. IsPasswordRequired narrows this to Td2 and Spnego,
    /// since Ldap and Tdnego pass the password to the builder only when it is non-empty.
    /// </summary>
    public static bool HasPassword(TeradataAuthenticationType authenticationType)
    {
        return authenticationType.IsOneOf(
            TeradataAuthenticationType.Td2,
            TeradataAuthenticationType.Spnego,
            TeradataAuthenticationType.Ldap,
            TeradataAuthenticationType.Tdnego);
    }

    public static bool IsPasswordRequired(TeradataAuthenticationType authenticationType)
    {
        return authenticationType.IsOneOf(
            TeradataAuthenticationType.Td2,
            TeradataAuthenticationType.Spnego);
    }

    /// <summary>
    /// Ldap and Tdnego are the only types whose builder branch copies this property into
    /// AuthenticationString; Jwt builds its own string from Token instead.
    /// </summary>
    public static bool HasAuthenticationString(TeradataAuthenticationType authenticationType)
    {
        return authenticationType.IsOneOf(
            TeradataAuthenticationType.Ldap,
            TeradataAuthenticationType.Tdnego);
    }

    public static bool HasToken(TeradataAuthenticationType authenticationType)
    {
        return authenticationType == TeradataAuthenticationType.Jwt;
    }
}
