using System;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Xml.Linq;
using Npgsql;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Represents a connector for a PostgreSQL system, from which it is possible to browse
/// database schemas and tables, and invoke SQL queries/commands against the database.
/// </summary>
[DisplayName("PostgreSQL")]
[SystemAttribute(KnownSystem.PostgreSQL)]
[CapsuleCapableConnector(typeof(PostgreSqlCapsuleRouter))]
public partial class PostgreSqlDataConnector : DbDataConnectorBase
{
    private string _serverName = string.Empty;
    /// <summary>
    /// Starts at the standard PostgreSQL port 5432. Null means the connection string leaves the
    /// port to the Npgsql default.
    /// </summary>
    private int? _port = 5432;
    private string _userName = string.Empty;
    private string _password = string.Empty;
    private bool _integratedSecurity;
    private bool _useSSL;

    /// <summary>
    /// Gets or sets the name of the PostgreSQL server to connect to (hostname or IP address).
    /// </summary>
    public string ServerName
    {
        get => _serverName;
        set => _serverName = value;
    }

    /// <summary>
    /// Gets or sets the port the server is listening to.
    /// </summary>
    public int? Port
    {
        get => _port;
        set => _port = value;
    }

    /// <summary>
    /// Gets or sets the user name used for database authentication.
    /// </summary>
    public string UserName
    {
        get => _userName;
        set => _userName = value;
    }

    /// <summary>
    /// Gets or sets the password used for database authentication.
    /// </summary>
    public string Password
    {
        get => _password;
        set => _password = value;
    }

    /// <summary>
    /// Gets or sets whether Windows user credentials are passed through to the PostgreSQL server,
    /// or database authentication is used.
    /// </summary>
    public bool IntegratedSecurity
    {
        get => _integratedSecurity;
        set => _integratedSecurity = value;
    }

    /// <summary>
    /// Gets or sets whether to use SSL when connecting to the PostgreSQL database.
    /// </summary>
    public bool UseSSL
    {
        get => _useSSL;
        set => _useSSL = value;
    }

    /// <inheritdoc />
    public override string GetConnectionString()
    {
        // See: http://www.npgsql.org/doc/connection-string-parameters.html

        NpgsqlConnectionStringBuilder nsb = new NpgsqlConnectionStringBuilder();
        nsb.Host = !string.IsNullOrWhiteSpace(ServerName) ? ServerName : XmlConstants.EmptyAttribute; // quirk - connection validation is based on this default setting
        nsb.Database = this.DatabaseName;
        // Prefer tries SSL and falls back to an unencrypted connection if the server does not
        // offer it; Disable never uses SSL.
        nsb.SslMode = this.UseSSL ? SslMode.Prefer : SslMode.Disable;

        if (this.IntegratedSecurity)
        {
            // With integrated security no password is passed. The user name is set only when one
            // is given; otherwise Npgsql chooses it.
            nsb.IntegratedSecurity = this.IntegratedSecurity;
            if (!string.IsNullOrEmpty(this.UserName))
            {
                nsb.Username = this.UserName;
            }
        }
        else
        {
            // Database login always sets both values, even when they are empty.
            nsb.Username = this.UserName;
            nsb.Password = this.Password;
        }

        if (Port.HasValue)
        {
            nsb.Port = Port.Value;
        }

        // Custom properties are applied after all built-in keys are set.
        this.AddCustomPropertiesToBuilder(nsb);

        return nsb.ConnectionString;
    }

    /// <inheritdoc />
    public override DbProviderFactory GetFactory()
    {
        return NpgsqlFactory.Instance;
    }

    #region I/O

    /// <inheritdoc />
    public override void Read(XElement data)
    {
        base.Read(data);

        this.ServerName = XmlUtil.GetXAttributeValue(data, "ServerName", true);
        this.Port = XmlUtil.GetXAttributeNullableIntValue(data, "Port");
        this.DatabaseName = XmlUtil.GetXAttributeValue(data, "DatabaseName", true);
        // The user name is stored encrypted like the password, not as a plain attribute.
        this.UserName = XmlUtil.GetDecryptedString(data, "UserName", String.Empty);
        this.Password = XmlUtil.GetDecryptedString(data, "Password", String.Empty);
        this.IntegratedSecurity = XmlUtil.GetXAttributeBoolValue(data, "IntegratedSecurity");
        this.UseSSL = XmlUtil.GetXAttributeBoolValue(data, "UseSSL");
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement result = base.Save(name);

        result.Add(
            XmlUtil.CreateAttribute("ServerName", this.ServerName),
            XmlUtil.CreateAttribute("DatabaseName", this.DatabaseName),
            XmlUtil.CreateAttribute("IntegratedSecurity", this.IntegratedSecurity),
            XmlUtil.CreateAttribute("UseSSL", this.UseSSL));

        // A null port writes no attribute, so Read must treat a missing Port attribute as no port
        // for null to survive a save and reload.
        if (this.Port.HasValue)
        {
            result.Add(XmlUtil.CreateAttribute("Port", this.Port.Value));
        }

        XmlUtil.AddEncryptedStringElement(result, "UserName", this.UserName, String.Empty);
        XmlUtil.AddEncryptedStringElement(result, "Password", this.Password, String.Empty);

        return result;
    }

    /// <inheritdoc />
    public override DataConnectorBase Clone()
    {
        // Any new setting must be copied here as well as read and saved, or copies silently lose
        // it.
        PostgreSqlDataConnector result = base.Clone<PostgreSqlDataConnector>();

        result.ServerName = this.ServerName;
        result.DatabaseName = this.DatabaseName;
        result.Port = this.Port;
        result.UserName = this.UserName;
        result.Password = this.Password;
        result.IntegratedSecurity = this.IntegratedSecurity;
        result.UseSSL = this.UseSSL;

        return result;
    }

    /// <inheritdoc />
    public override bool AreConnectionSettingsEqual(object obj)
    {
        // Name counts as a connection setting here. The password and custom properties are not
        // compared, so connectors differing only in those count as equal.
        if (obj is PostgreSqlDataConnector other)
        {
            return this.Name == other.Name
                   && this.ServerName == other.ServerName
                   && this.Port == other.Port
                   && this.DatabaseName == other.DatabaseName
                   && this.UserName == other.UserName
                   && this.IntegratedSecurity == other.IntegratedSecurity
                   && this.UseSSL == other.UseSSL;
        }
        else
        {
            return false;
        }
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        // Credentials are left out of the table; DatabaseName appears under the label Catalog
        // Name.
        Documentation.Table table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Setting", "Value");
        table.AddRow("Server Name", this.ServerName);
        if (Port.HasValue)
        {
            table.AddRow("Port", Port.ToString());
        }

        table.AddRow("Integrated Security", ContractsUtil.BoolToYesNo(this.IntegratedSecurity));
        table.AddRow("Catalog Name", this.DatabaseName);
        table.AddRow("Use SSL", ContractsUtil.BoolToYesNo(this.UseSSL));
    }

    #endregion
}
