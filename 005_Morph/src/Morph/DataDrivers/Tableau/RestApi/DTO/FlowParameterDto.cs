/*
 * Reads one flow parameter element into a DTO that keeps every value as text, including the
 * required flag, for FlowParameter to convert.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct FlowParameterDto
{
    public string Id;
    public string Type;
    public string Name;
    public string Description;
    public string Value;
    public string IsRequired;
    public string DomainType;
    public string[] Values;

    public static FlowParameterDto ParseFlowParameter(XElement e, XNamespace ns)
    {
        FlowParameterDto p = default;
        p.Id = e.Attribute("id").Value;
        p.Type = e.Attribute("type").Value;
        p.Name = e.Attribute("name").Value;
        p.Description = e.Attribute("description").Value;
        p.Value = e.Attribute("value").Value;
        p.IsRequired = e.Attribute("isRequired").Value;
        // The domain element is required; without it, reading its type throws
        // NullReferenceException.
        var domain = e.Element(ns + "domain");
        p.DomainType = domain.Attribute("type").Value;
        // Only the exact, case-sensitive text "list" collects the value elements; any other domain
        // type leaves an empty array.
        p.Values = "list" == p.DomainType
            ? domain.Descendants(ns + "value").Select(a => a.Value).ToArray()
            : [];
        return p;
    }
}
