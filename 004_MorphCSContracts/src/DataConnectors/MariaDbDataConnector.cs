/*
 * Configures a MariaDB connection on top of the MySql connector, adding one flag that picks which
 * ADO.NET driver factory opens connections. The flag is added to the inherited XML round-trip,
 * cloning, settings comparison and documentation table.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.DataConnectors.DatabaseConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using MySqlConnector;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[CapsuleCapableConnector(typeof(MariaDbCapsuleRouter))]
[DisplayName("MariaDB")]
[SystemAttribute(KnownSystem.MariaDb)]
public class MariaDbDataConnector : MySqlDataConnector
{
    public MariaDbDataConnector()
    {
    }

    bool useLegacyDriver;

    public bool UseLegacyDriver { get => useLegacyDriver; set => useLegacyDriver = value; }

    /// <summary>
    /// These overrides replace the MySql base's salt values for the user name and password.
    /// </summary>
    protected override string UserNameSalt => "_Mdb_UN";
    protected override string PasswordSalt => "_Mdb_P";

    public override DbProviderFactory GetFactory()
    {
        // True selects MySql.Data's factory; false selects MySqlConnector's.
        return UseLegacyDriver ? MySql.Data.MySqlClient.MySqlClientFactory.Instance : MySqlConnectorFactory.Instance;
    }

    public override DataConnectorBase Clone()
    {
        var clone = base.Clone<MariaDbDataConnector>();
        // After the base clone and CloneTo, the driver flag is copied here because it exists only
        // on this type.
        CloneTo(clone);
        clone.UseLegacyDriver = UseLegacyDriver;
        return clone;
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        // A missing attribute turns the legacy driver on.
        UseLegacyDriver = XmlUtil.GetXAttributeBoolValue(data, ConstantsXml.UseLegacyDriver, true);
    }

    public override XElement Save(string name)
    {
        var res = base.Save(name);

        res.Add(XmlUtil.CreateAttribute(ConstantsXml.UseLegacyDriver, UseLegacyDriver));

        return res;
    }

    public override bool AreConnectionSettingsEqual(object? obj)
    {
        // A plain MySqlDataConnector never matches; both must be MariaDB with equal base settings
        // and the same driver flag.
        return obj is MariaDbDataConnector other && base.AreConnectionSettingsEqual(obj as MySqlDataConnector) && other.UseLegacyDriver == UseLegacyDriver;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        base.GenerateDocumentationOverride(subsection);

        // The row is added only if the base left a table as the last item; otherwise it is left
        // out.
        if (subsection.Items.LastOrDefault() is Documentation.Table table)
        {
            table.AddRow("Use exposed driver", UseLegacyDriver.BoolToYesNo());
        }
    }
}
