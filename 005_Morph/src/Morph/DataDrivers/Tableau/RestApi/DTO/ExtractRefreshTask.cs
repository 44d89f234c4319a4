using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct ExtractRefreshTask
{
    // task element attributes
    public string Id;
    public string Type;

    // datasource element attributes
    public string DatasourceId;

    // workbook element attributes
    public string WorkbookId;

    /// <summary>
    /// A task refers to either a workbook or a datasource, so whichever one is absent leaves its id
    /// null.
    /// </summary>
    public static List<ExtractRefreshTask> ParseExtractRefreshTasks(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "task")
            .Select(a =>
            {
                ExtractRefreshTask t;
                t.Id = a.Attribute("id").Value;
                t.Type = a.Attribute("type").Value;
                var c = a.Element(ns + "workbook");
                var d = a.Element(ns + "datasource");

                // The ?. covers only a missing element; an element without an id attribute still
                // throws.
                t.WorkbookId = c?.Attribute("id").Value;
                t.DatasourceId = d?.Attribute("id").Value;
                return t;
            }).ToList();
    }
}
