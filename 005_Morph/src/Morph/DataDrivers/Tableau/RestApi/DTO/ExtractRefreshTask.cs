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
                // The documented reply (List Extract Refresh Tasks in Site) holds each task's
                // settings in an extractRefresh element inside the task element; a task element
                // without one is read as holding them itself.
                var r = a.Element(ns + "extractRefresh") ?? a;
                ExtractRefreshTask t;
                t.Id = r.Attribute("id").Value;
                t.Type = r.Attribute("type").Value;
                var c = r.Element(ns + "workbook");
                var d = r.Element(ns + "datasource");

                // The ?. covers only a missing element; an element without an id attribute still
                // throws.
                t.WorkbookId = c?.Attribute("id").Value;
                t.DatasourceId = d?.Attribute("id").Value;
                return t;
            }).ToList();
    }
}
