/*
 * Parses workbook elements from a REST API XML reply, all of them lazily or only the first, along
 * with the id and name of each workbook's project.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Workbook
{
    public string Id;
    public string Name;
    public string WebpageUrl;
    public string ProjectId;
    public string ProjectName;

    public static IEnumerable<Workbook> ParseWorkbooks(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "workbook")
            .Select(a => _ParseWorkbook(a, ns));
    }

    public static Workbook ParseWorkbook(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "workbook").Select(a => _ParseWorkbook(a, ns)).First();
    }

    public static Workbook _ParseWorkbook(XElement e, XNamespace ns)
    {
        Workbook w;
        w.Id = e.Attribute("id").Value;
        w.Name = e.Attribute("name").Value;
        // An absent webpageUrl leaves WebpageUrl null.
        w.WebpageUrl = e.Attribute("webpageUrl")?.Value;
        var project = e.Element(ns + "project");
        // The project element is optional, but when present both its id and name attributes must
        // exist or NullReferenceException is thrown.
        w.ProjectId = project != null ? project.Attribute("id").Value : null;
        w.ProjectName = project != null ? project.Attribute("name").Value : null;
        return w;
    }
}
