/*
 * Describes a connection reached through a named ODBC data source, plus the SQL dialect used to
 * talk to it, and turns these settings into an ODBC connection string. The authentication type
 * decides which credentials are used. UserName adds only a user ID, UserNameAndPassword adds a
 * user ID and a password, and any other mode adds neither. The same rule governs what Read loads
 * and Save writes. Clone and AreConnectionSettingsEqual carry and compare the same set of fields.
 * A dialect wrapper is always present, because both constructors assign one and the setter rejects
 * null.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Data connector that uses ODBC to connect to the source.
/// </summary>
[DisplayName("ODBC")]
[Topmost]
[SystemAttribute(SystemAttributeMode.AllDatabases)]
[SystemAttribute(
	KnownSystem.Access,
	KnownSystem.Db2,
	KnownSystem.Db2ForISeries,
	KnownSystem.Exasol,
	KnownSystem.Hana,
	KnownSystem.SybaseIq,
	KnownSystem.Vertica,
	KnownSystem.Databricks,
	KnownSystem.GenericSql2003,
	KnownSystem.ApacheHive,
	KnownSystem.AwsAthena,
	KnownSystem.Denodo)]
[CapsuleCapableConnector(typeof(OdbcCapsuleRouter))]
public partial class OdbcDataConnector : DbDataConnectorBase
{
    private ISqlDialectType sqlDialectType;
    private OdbcDataSourceType dataSourceType;
    private OdbcAuthenticationType authenticationType;
    private string dataSourceName = string.Empty;
    private string userName = string.Empty;
    private string password = string.Empty;

    public OdbcDataConnector()
    {
        SqlDialectType = new NullSqlDialectType();
    }

    /// <summary>
    /// Only the runtime type of the given dialect is kept, wrapped in a SqlDialectType. The dialect
    /// instance itself is not stored.
    /// </summary>
    public OdbcDataConnector(ISqlDialect sqlDialect)
    {
        SqlDialectType = new SqlDialectType(sqlDialect.GetType());
    }

    public OdbcDataSourceType DataSourceType
    {
        get
        {
            return dataSourceType;
        }
        set
        {
            dataSourceType = value;
        }
    }

    public string DataSourceName
    {
        get
        {
            return dataSourceName;
        }
        set
        {
            dataSourceName = value;
        }
    }

    public OdbcAuthenticationType AuthenticationType
    {
        get
        {
            return authenticationType;
        }
        set
        {
            authenticationType = value;
        }
    }

    public string UserName
    {
        get
        {
            return userName;
        }
        set
        {
            userName = value;
        }
    }

    public string Password
    {
        get
        {
            return password;
        }
        set
        {
            password = value;
        }
    }

    public ISqlDialectType SqlDialectType
    {
        get
        {
            return sqlDialectType;
        }
        set
        {
            ArgumentNullException.ThrowIfNull(value);

            sqlDialectType = value;
        }
    }

    /// <summary>
    /// Appends the dialect's display name in parentheses. For example, base "ODBC" and dialect
    /// "Exasol" give "ODBC (Exasol)".
    /// </summary>
    public override string DisplayName
    {
        get
        {
            return $"{base.DisplayName} ({SqlDialectType.DisplayName})";
        }
    }

    public override string DriverName
    {
        get
        {
            return SqlDialectType.DisplayName;
        }
    }

    /// <summary>
    /// Requires an exact type match, so a dialect that merely derives from T returns false.
    /// </summary>
    public bool IsDialect<T>()
        where T : ISqlDialect
    {
        return SqlDialectType.Type == typeof(T);
    }

    /// <summary>
    /// Entries are added in order: DSN, then credentials for the current mode, then custom
    /// properties, then the BigQuery default. For example, UserName mode with DSN "Sales" and user
    /// "bob" yields DSN and UID entries but no PWD.
    /// </summary>
    public override string GetConnectionString()
    {
        OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder();

        builder["DSN"] = DataSourceName;

        if (AuthenticationType == OdbcAuthenticationType.UserNameAndPassword
            || AuthenticationType == OdbcAuthenticationType.UserName)
        {
            builder["UID"] = UserName;
        }

		if (AuthenticationType == OdbcAuthenticationType.UserNameAndPassword)
		{
			builder["PWD"] = Password;
		}

		AddCustomPropertiesToBuilder(builder);

		// This runs after the custom properties are added, and it only fills a missing key. A
		// user-supplied OverrideSqlGCloudProject value therefore wins over the "false" default.
		EnforceBigQueryOverrideSqlGCloudProject(this, builder);

		return builder.ConnectionString;
	}

	private static void EnforceBigQueryOverrideSqlGCloudProject(
		OdbcDataConnector self,
		OdbcConnectionStringBuilder builder)
	{
		if (self.SqlDialectType.Type == typeof(BigQueryDialect) && !builder.ContainsKey("OverrideSqlGCloudProject"))
		{
			builder.Add("OverrideSqlGCloudProject", "false");
		}
	}

	public override DbProviderFactory GetFactory()
    {
        return OdbcFactory.Instance;
    }

    /// <summary>
    /// The base state is read first, then the ODBC attributes. A missing data source type falls
    /// back to User, and a missing authentication mode falls back to UserNameAndPassword.
    /// Credentials not used by the mode are not read, so those properties keep whatever values they
    /// already had.
    /// </summary>
    public override void Read(XElement data)
    {
        base.Read(data);

        DataSourceType = XmlUtil.GetXAttributeEnumValue(data, "data_source_type", OdbcDataSourceType.User);
        DataSourceName = XmlUtil.GetXAttributeValue(data, "data_source_name");

        string sqlDialectName = XmlUtil.GetXAttributeValue(data, "sql_dialect");
        SqlDialectType = SqlDialectTypesRegistry.GetByClassName(sqlDialectName);

        AuthenticationType = XmlUtil.GetXAttributeEnumValue(data, ConstData.AttributeDataConnectorAuthenticationMode, OdbcAuthenticationType.UserNameAndPassword);
        if (HelperUtil.IsOneOf(AuthenticationType, OdbcAuthenticationType.UserName, OdbcAuthenticationType.UserNameAndPassword))
        {
            UserName = XmlUtil.lsd(data, ConstData.ElNameDataConnectorUserName, "");
        }

		if (AuthenticationType == OdbcAuthenticationType.UserNameAndPassword)
		{
			Password = XmlUtil.lsd(data, ConstData.ElNameDataConnectorPassword, "");
		}

		string databaseName = XmlUtil.GetXAttributeValue(data, "database_name");
		// An empty or absent database_name attribute is stored as null, so the two cases are
		// treated alike.
		DatabaseName = !string.IsNullOrEmpty(databaseName) ? databaseName : null;
	}

    /// <summary>
    /// Mirrors Read and uses the same attribute names. An empty DSN or dialect class name is
    /// omitted, and credentials are written only for the modes that use them. A Save and Read round
    /// trip therefore drops credentials the mode does not use.
    /// </summary>
    public override XElement Save(string name)
    {
        XElement outputXml = base.Save(name);

        outputXml.Add(XmlUtil.CreateAttribute("data_source_type", DataSourceType));
        XmlUtil.AddStringAttributeIfNotEmpty(outputXml, "data_source_name", DataSourceName);
        XmlUtil.AddStringAttributeIfNotEmpty(outputXml, "sql_dialect", SqlDialectType.ClassName);

        outputXml.Add(XmlUtil.CreateAttribute(ConstData.AttributeDataConnectorAuthenticationMode, AuthenticationType));
        if (HelperUtil.IsOneOf(AuthenticationType, OdbcAuthenticationType.UserName, OdbcAuthenticationType.UserNameAndPassword))
        {
            XmlUtil.lsd(outputXml, ConstData.ElNameDataConnectorUserName, UserName, "");
        }

		if (AuthenticationType == OdbcAuthenticationType.UserNameAndPassword)
		{
			XmlUtil.lsd(outputXml, ConstData.ElNameDataConnectorPassword, Password, "");
		}
		XmlUtil.AddStringAttributeIfNotEmpty(outputXml, "database_name", DatabaseName);

		return outputXml;
    }

    /// <summary>
    /// The ODBC-specific fields are copied here after the generic Clone&lt;T&gt;. The dialect
    /// wrapper object is shared with the clone, not duplicated.
    /// </summary>
    public override DataConnectorBase Clone()
    {
        var newDataConnector = Clone<OdbcDataConnector>();

        newDataConnector.DataSourceType = DataSourceType;
        newDataConnector.DataSourceName = DataSourceName;
        newDataConnector.SqlDialectType = SqlDialectType;
        newDataConnector.AuthenticationType = AuthenticationType;
        newDataConnector.UserName = UserName;
        newDataConnector.Password = Password;
        newDataConnector.DatabaseName = DatabaseName;

        return newDataConnector;
    }

    public override bool AreConnectionSettingsEqual(object obj)
    {
        var other = obj as OdbcDataConnector;

        // Password is not compared, so connectors differing only in password count as equal.
        // SqlDialectType is compared by its class name (null when none is set), not by the wrapper
        // instance; Type throws for a missing or unset dialect.
        return other != null
               && this.Name == other.Name
               && this.DataSourceType == other.DataSourceType
               && this.DataSourceName == other.DataSourceName
               && this.SqlDialectType.ClassName == other.SqlDialectType.ClassName
               && this.AuthenticationType == other.AuthenticationType
               && this.UserName == other.UserName;
    }

    /// <summary>
    /// Builds a two-column table with a header row. The dialect row is skipped when no class name
    /// is set, and the user name and password are never listed.
    /// </summary>
    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        table.AddRow("Data source type", DataSourceType.ToString());
        table.AddRow("Data source name", DataSourceName);
        if (!string.IsNullOrEmpty(SqlDialectType.ClassName))
        {
            table.AddRow("SQL dialect", SqlDialectType.ClassName);
        }
        table.AddRow("Authentication type", EnumUtil.GetEnumDescription(AuthenticationType));
    }

    /// <summary>
    /// Returns true for every mode except UserNameAndPassword, so the UserName-only mode also
    /// counts as refused.
    /// </summary>
    public static bool IsPerUserRefused(OdbcAuthenticationType authenticationType)
    {
        return authenticationType != OdbcAuthenticationType.UserNameAndPassword;
    }

}
