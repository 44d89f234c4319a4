/*
 * Describes an Oracle database connection and turns it into an ODP.NET connection string. Two
 * choices decide which settings matter: ConnectionType (Basic host/port or a TNS network alias)
 * and, for Basic, IdentifierType (service name or SID). Authentication takes one of three routes:
 * integrated, proxy user, or user name and password. Read and Save follow the same branches, so
 * only the settings for the selected options are written to and read from XML. Clone and
 * AreConnectionSettingsEqual, by contrast, cover every field.
 */
using System.Data;
using System.Data.Common;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Oracle.ManagedDataAccess.Client;

namespace Morph.CSContracts.DataConnectors;

#region OracleDataConnector

[DisplayName("Oracle")]
[System(KnownSystem.Oracle)]
[CapsuleCapableConnector(typeof(OracleCapsuleRouter))]
public partial class OracleDataConnector : DbDataConnectorBase
{
    /// <summary>
    /// Copied once from OracleConfiguration.FetchSize when the type is initialized; later changes
    /// to that setting are not reflected here.
    /// </summary>
    public static int DefaultFetchSize = OracleConfiguration.FetchSize;

    private bool integratedSecurity;
    private string userName = string.Empty;
    private string password = string.Empty;
    private bool useProxyUser;
    private string proxyUserName = string.Empty;
    private OracleConnectionType connectionType;
    private string hostName = string.Empty;
    /// <summary>
    /// Default for new instances only; Read falls back to 0, not 1521, when a Basic connection has
    /// no port attribute.
    /// </summary>
    private int port = 1521;
    private string networkAlias = string.Empty;
    private OracleIdentifierType identifierType;
    private string sid = string.Empty;
    /// <summary>
    /// Null means no fetch size was configured, and Save then omits the attribute and the
    /// documentation omits the row.
    /// </summary>
    private int? fetchSize;

    public bool IntegratedSecurity
    {
        get => integratedSecurity;
        set => integratedSecurity = value;
    }

    public string UserName
    {
        get => userName;
        set => userName = value;
    }

    public string Password
    {
        get => password;
        set => password = value;
    }

    public bool UseProxyUser
    {
        get => useProxyUser;
        set => useProxyUser = value;
    }

    public string ProxyUserName
    {
        get => proxyUserName;
        set => proxyUserName = value;
    }

    public OracleConnectionType ConnectionType
    {
        get => connectionType;
        set => connectionType = value;
    }

    public string HostName
    {
        get => hostName;
        set => hostName = value;
    }

    public int Port
    {
        get => port;
        set => port = value;
    }

    public string NetworkAlias
    {
        get => networkAlias;
        set => networkAlias = value;
    }

    public OracleIdentifierType IdentifierType
    {
        get => identifierType;
        set => identifierType = value;
    }

    public string Sid
    {
        get => sid;
        set => sid = value;
    }

    public int? FetchSize
    {
        get => fetchSize;
        set => fetchSize = value;
    }

    /// <summary>
    /// Builds the data source from the connection type, then sets credentials by authentication
    /// mode, then applies custom properties last. Example: Basic with ServiceName, HostName "db1",
    /// Port 1521 and DatabaseName "ORCL" gives a DESCRIPTION string with (HOST = db1)(PORT = 1521)
    /// and (SERVICE_NAME = ORCL).
    /// </summary>
    public override string GetConnectionString()
    {
        OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder();
        // Only Basic and TNS are handled; any other value leaves DataSource unset.
        switch (ConnectionType)
        {
            case OracleConnectionType.Basic:
            {
                if (IdentifierType == OracleIdentifierType.ServiceName)
                {
                    // The service name comes from the base class's DatabaseName, not from a field
                    // of this class.
                    builder.DataSource =
                        $"(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {HostName})(PORT = {Port}))) (CONNECT_DATA = (SERVICE_NAME = {DatabaseName})))";
                }
                else if (IdentifierType == OracleIdentifierType.SID)
                {
                    builder.DataSource =
                        $"(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {HostName})(PORT = {Port}))) (CONNECT_DATA = (SID = {Sid})))";
                }
                else
                {
                    // Stops here instead of producing a connection string with no CONNECT_DATA
                    // target.
                    throw new SystemFailureException("Unexpected Oracle identifier type: " + IdentifierType);
                }

                break;
            }
            case OracleConnectionType.TNS:
            {
                builder.DataSource = NetworkAlias;
                // Connection validation is turned on only for the TNS alias path.
                builder.ValidateConnection = true;
                break;
            }
        }

        if (IntegratedSecurity)
        {
            // A "/" user ID asks Oracle for OS-authenticated login, so no password is set.
            builder.UserID = "/";
        }
        else if (UseProxyUser)
        {
            // In proxy mode the stored Password goes to ProxyPassword, not Password, and
            // authenticates ProxyUserName on behalf of UserName.
            builder.UserID = UserName;
            builder.ProxyUserId = ProxyUserName;
            builder.ProxyPassword = Password;
        }
        else
        {
            builder.UserID = UserName;
            builder.Password = Password;
        }

        // Runs after the built-in settings are in place.
        AddCustomPropertiesToBuilder(builder);

        return builder.ConnectionString;
    }

    public override DbProviderFactory GetFactory()
    {
        return OracleClientFactory.Instance;
    }

    /// <summary>
    /// Lists the entries reported by Oracle's data source enumerator, taking the first column of
    /// each row; a null cell becomes an empty string.
    /// </summary>
    public static List<string> GetNetworkAliases()
    {
        List<string> aliases = new List<string>();

        try
        {
            DataTable dataTable = OracleClientFactory.Instance.CreateDataSourceEnumerator().GetDataSources();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                aliases.Add(dataTable.Rows[i][0].ToString() ?? "");
            }
        }
        catch (Exception)
        {
        }

        return aliases;
    }

    /// <summary>
    /// Repeats the full enumeration on every call.
    /// </summary>
    public static bool HasNetworkAliases()
    {
        return GetNetworkAliases().Count > 0;
    }

    /// <summary>
    /// True when either flag is set, e.g. (false, true) gives true; only (false, false) gives
    /// false.
    /// </summary>
    public static bool IsPerUserRefused(bool integratedSecurity, bool useProxyUser)
    {
        return integratedSecurity || useProxyUser;
    }

    public override void Read(XElement data)
    {
        // The base class reads its share first, including DatabaseName, which is overwritten below
        // for a Basic service-name connection.
        base.Read(data);

        IntegratedSecurity = XmlUtil.GetXAttributeBoolValue(data, XmlAttrStrings.OracleIntegratedSecurity, true);

        UserName = XmlUtil.GetXAttributeEncryptedStringValue(data, XmlAttrStrings.UserName, false);
        Password = XmlUtil.GetXAttributeEncryptedStringValue(data, XmlAttrStrings.Password, false);
        UseProxyUser = XmlUtil.GetXAttributeBoolValue(data, XmlAttrStrings.UseProxyUser, false);
        // ProxyUserName is read only when proxy mode is on; otherwise it keeps its current value.
        if (UseProxyUser)
        {
            ProxyUserName = XmlUtil.GetXAttributeEncryptedStringValue(data, XmlAttrStrings.ProxyUserName, false);
        }

        ConnectionType = XmlUtil.GetXAttributeEnumValue(data, XmlAttrStrings.ConnectionType, OracleConnectionType.Basic);
        // Only the attributes for the stored connection type are read; the other branch's fields
        // keep their current values.
        if (ConnectionType == OracleConnectionType.Basic)
        {
            HostName = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.HostName, true);
            // Falls back to 0 when the attribute is missing.
            Port = XmlUtil.GetXAttributeIntValue(data, XmlAttrStrings.PortNumber, 0);

            IdentifierType = XmlUtil.GetXAttributeEnumValue(data, XmlAttrStrings.OracleIdentifierType, OracleIdentifierType.ServiceName);
            if (IdentifierType == OracleIdentifierType.ServiceName)
            {
                DatabaseName = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.DatabaseName, true);
            }
            else
            {
                Sid = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.OracleSid, true);
            }
        }
        else
        {
            NetworkAlias = XmlUtil.GetXAttributeValue(data, XmlAttrStrings.OracleNetworkAlias, true);
        }

        // Yields null when the attribute is absent, matching Save, which writes it only when set.
        FetchSize = XmlUtil.GetXAttributeNullableIntValue(data, XmlAttrStrings.OracleFetchSize);
    }

    public override XElement Save(string name)
    {
        // Writes attributes in the same order and under the same conditions that Read expects.
        var element = base.Save(name);

        // IntegratedSecurity and UseProxyUser are always written, while ProxyUserName depends on
        // UseProxyUser.
        element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.OracleIntegratedSecurity, IntegratedSecurity));

        XmlUtil.AddStringEncryptedAttribute(element, XmlAttrStrings.UserName, UserName, false);
        XmlUtil.AddStringEncryptedAttribute(element, XmlAttrStrings.Password, Password, false);

        element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.UseProxyUser, UseProxyUser));
        if (UseProxyUser)
        {
            XmlUtil.AddStringEncryptedAttribute(element, XmlAttrStrings.ProxyUserName, ProxyUserName, false);
        }

        element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.ConnectionType, ConnectionType));

        // Values for the branch not chosen are not saved, so they are lost on a save and read
        // round trip.
        if (ConnectionType == OracleConnectionType.Basic)
        {
            element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.HostName, HostName),
                        XmlUtil.CreateAttribute(XmlAttrStrings.PortNumber, Port),
                        XmlUtil.CreateAttribute(XmlAttrStrings.OracleIdentifierType, IdentifierType));
            if (IdentifierType == OracleIdentifierType.ServiceName)
            {
                element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.DatabaseName, DatabaseName));
            }
            else
            {
                element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.OracleSid, Sid));
            }
        }
        else
        {
            element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.OracleNetworkAlias, NetworkAlias));
        }

        if (FetchSize.HasValue)
        {
            element.Add(XmlUtil.CreateAttribute(XmlAttrStrings.OracleFetchSize, FetchSize.Value));
        }

        return element;
    }

    public override DataConnectorBase Clone()
    {
        // Unlike Save, this copies every field, including those of unused branches, so a clone
        // keeps them.
        OracleDataConnector clone = Clone<OracleDataConnector>();

        clone.IntegratedSecurity = IntegratedSecurity;
        clone.UserName = UserName;
        clone.Password = Password;
        clone.UseProxyUser = UseProxyUser;
        clone.ProxyUserName = ProxyUserName;
        clone.ConnectionType = ConnectionType;
        clone.HostName = HostName;
        clone.Port = Port;
        clone.IdentifierType = IdentifierType;
        clone.DatabaseName = DatabaseName;
        clone.Sid = Sid;
        clone.NetworkAlias = NetworkAlias;
        clone.FetchSize = FetchSize;

        return clone;
    }

    public override bool AreConnectionSettingsEqual(object obj)
    {
        if (obj is OracleDataConnector other)
        {
            // Name and every connection field are compared except Password, so connectors
            // differing only in password count as equal.
            return Name == other.Name &&
                   IntegratedSecurity == other.IntegratedSecurity &&
                   UserName == other.UserName &&
                   UseProxyUser == other.UseProxyUser &&
                   ProxyUserName == other.ProxyUserName &&
                   ConnectionType == other.ConnectionType &&
                   HostName == other.HostName &&
                   Port == other.Port &&
                   IdentifierType == other.IdentifierType &&
                   DatabaseName == other.DatabaseName &&
                   NetworkAlias == other.NetworkAlias &&
                   Sid == other.Sid &&
                   FetchSize == other.FetchSize;
        }

        // Any object that is not an OracleDataConnector, including null, is never equal.
        return false;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);
        table.AddRow(TableHeader);
        // Rows follow the same branches as Save, so only the active host/port/identifier or alias
        // appears.
        if (ConnectionType == OracleConnectionType.Basic)
        {
            table.AddRow("Host Name", HostName);
            table.AddRow("Port", Port.ToString());
            if (IdentifierType == OracleIdentifierType.ServiceName)
            {
                table.AddRow("Database Name", DatabaseName);
            }
            else
            {
                table.AddRow("Sid", Sid);
            }
        }
        else
        {
            table.AddRow("Network Alias Name", NetworkAlias);
        }

        table.AddRow("Integrated Security", ContractsUtil.BoolToYesNo(IntegratedSecurity));
        // The password is never listed, and the user name appears only when non-empty.
        if (!string.IsNullOrEmpty(UserName))
        {
            table.AddRow("Username", UserName);
        }

        if (UseProxyUser)
        {
            table.AddRow("Proxy Username", ProxyUserName);
        }

        if (FetchSize.HasValue)
        {
            // For example, FetchSize 500 is shown as "500 rows".
            table.AddRow("Fetch size", $"{FetchSize.Value} rows");
        }
    }
}

#endregion
