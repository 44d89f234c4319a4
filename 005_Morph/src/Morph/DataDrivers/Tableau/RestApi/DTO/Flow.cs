/*
 * Parses flow elements from a REST API XML reply, either all of them lazily or only the first,
 * optionally with their parameters read through FlowParameterDto.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Flow
{
    public string Id;
    public string Name;
    public string Description;
    public string WebpageUrl;
    public FlowParameterDto[] Parameters;

    public static IEnumerable<Flow> ParseFlows(XDocument doc, bool parseParams)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "flow").Select(a => ParseFlow(a, ns, parseParams));
    }

    public static Flow ParseFlow(XDocument doc, bool parseParams)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        // First throws InvalidOperationException when the reply holds no flow element.
        return doc.Descendants(ns + "flow").Select(a => ParseFlow(a, ns, parseParams)).First();
    }

    private static Flow ParseFlow(XElement e, XNamespace ns, bool parseParams)
    {
        Flow f;
        f.Id = e.Attribute("id").Value;
        f.Name = e.Attribute("name").Value;
        // Description and webpageUrl are required here; a flow lacking either throws
        // NullReferenceException.
        f.Description = e.Attribute("description").Value;
        f.WebpageUrl = e.Attribute("webpageUrl").Value;
        // Parameter elements are matched at any depth below the flow; with parseParams false the
        // array is empty, never null.
        f.Parameters = parseParams
            ? e.Descendants(ns + "parameter").Select(p => FlowParameterDto.ParseFlowParameter(p, ns)).ToArray()
            : [];
        return f;
    }
}
