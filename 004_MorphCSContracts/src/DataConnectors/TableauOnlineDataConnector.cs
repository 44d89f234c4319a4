/*
 * Describes a connector to a Tableau Cloud site whose API host depends on a chosen pod zone. The
 * zone is stored beside the base connector settings. Read and Save handle it as a "zone" XML
 * attribute after the base class has processed the rest. Clone copies it onto the base copy, and
 * Host is always rebuilt from Protocol, Zone and HostBase.
 */
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.DataConnectors;

[LogicOwner(CodeOwners.Andrew_Wellazo)]
[DisplayName("Tableau Online")]
[DataConnectorClass("Tableau", "Tableau Online connector")]
public partial class TableauOnlineDataConnector : TableauDataConnectorBase
{
    /// <summary>
    /// Zone values offered to callers through Zones; the Zone property itself does not check values
    /// against this list.
    /// </summary>
    private static readonly string[] zones = ["10az", "10ay", "us-east-1", "us-west-2", "ap-southeast-2", "eu-west-1", "ca-central-1", "eu-central-1", "au-east-1", "in-east-1", "uk-west-2", "sa-east-1", "us-east4-gcp"];
    // API calls for Tableau Cloud use a dynamic host address. Ex: https://prod-apnortheast-a.online.tableau.com
    // For Tableau Cloud sites, instead of using the server address http://MyServer, use the pod address: https://prod-apnortheast-a.online.tableau.com.

    private string zone = string.Empty;

    public TableauOnlineDataConnector()
    {
    }

    public string Zone
    {
        get { return zone;}
        set { zone = value; }
    }
    
    public static string[] Zones => zones;

    public override string Host
    {
        get { return $"{Protocol}://{Zone}.{HostBase}"; }
        // Assignments are discarded, because the host is always derived from the zone.
        set { }
    }

    public override void Read(XElement data)
    {
        base.Read(data);
        Zone = XmlUtil.GetXAttributeValue(data, "zone");
    }

    public override XElement Save(string name)
    {
        var element = base.Save(name);
        element.Add(XmlUtil.CreateAttribute("zone", Zone));
        return element;
    }

    public override DataConnectorBase Clone()
    {
        var ret = Clone<TableauOnlineDataConnector>();
        ret.Zone = Zone;
        return ret;
    }
    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);
        table.AddRow("Connection name", Name);
        table.AddRow("zone", Zone);
        if (!string.IsNullOrEmpty(SiteID))
        {
            table.AddRow("site id", SiteID);
        }
    }
}
