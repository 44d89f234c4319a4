/*
 * Reads datasource entries from a REST API XML reply, taking id, name and type from each
 * datasource element and the id and name of its nested project element.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Datasource
{
    public string Id;
    public string Name;
    public string Type;
    public string ProjectId;
    public string ProjectName;

    public static IEnumerable<Datasource> ParseDatasources(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        // Lazy and matches datasource elements at any depth; a missing attribute or project
        // element throws NullReferenceException only when that item is enumerated.
        return doc.Descendants(ns + "datasource")
            .Select(a => ParseDatasource(a, ns));
    }

    public static Datasource ParseDatasource(XElement e, XNamespace ns)
    {
        Datasource d;
        d.Id = e.Attribute("id").Value;
        d.Name = e.Attribute("name").Value;
        d.Type = e.Attribute("type").Value;
        var project = e.Element(ns + "project");
        d.ProjectId = project.Attribute("id").Value;
        d.ProjectName = project.Attribute("name").Value;
        return d;
    }
}
