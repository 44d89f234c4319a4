/*
 * Reads the product version, its build attribute and the REST API version from a server info
 * reply.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct ServerInfo
{
    public Version ProductVersion;
    public string Build;
    public Version RestApiVersion;

    public static ServerInfo Parse(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        var xProduct = doc.Root.Element(ns + "serverInfo");
        var xProductVersion = xProduct.Element(ns + "productVersion").Value;
        var xBuild = xProduct.Element(ns + "productVersion").Attribute("build").Value;
        var xApiVersion = xProduct.Element(ns + "restApiVersion").Value;
        ServerInfo I;
        // Version.Parse needs two to four numeric parts, so "3.19" gives Major 3 and Minor 19; any
        // other form throws.
        I.ProductVersion = Version.Parse(xProductVersion);
        I.Build = xBuild;
        I.RestApiVersion = Version.Parse(xApiVersion);
        return I;
    }
}
