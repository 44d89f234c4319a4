/*
 * Parses project elements from a REST API XML reply into an id, a name and an optional parent id.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Project
{
    public string Id;
    public string Name;
    public string ParentProjectId;

    public static IEnumerable<Project> ParseProjects(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        // Lazy, and matches project elements at any depth, including ones nested inside other
        // elements.
        return doc.Descendants(ns + "project").Select(a => ParseProject(a, ns));
    }

    public static Project ParseProject(XElement e, XNamespace ns)
    {
        Project p;
        p.Id = e.Attribute("id").Value;
        p.Name = e.Attribute("name").Value;
        // An absent parentProjectId attribute leaves ParentProjectId null instead of throwing.
        p.ParentProjectId = e.Attribute("parentProjectId")?.Value;
        return p;
    }
}
