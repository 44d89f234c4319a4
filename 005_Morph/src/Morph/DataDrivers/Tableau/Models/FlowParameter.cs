/*
 * Turns the string-typed flow parameter DTO read from XML into a read-only model, converting type
 * and domain type to enums and the required flag to a bool.
 */
using Morph.DataDrivers.Tableau.RestApi.DTO;

namespace Morph.DataDrivers.Tableau.Models;

public class FlowParameter
{
    private readonly string id;
    private readonly FlowParameterType type;
    private readonly string name;
    private readonly string description;
    private readonly string value;
    private readonly bool isRequired;
    private readonly FlowParameterDomainType domainType;
    private readonly string[] values;

    public FlowParameter(FlowParameterDto dto)
    {
        id = dto.Id;
        // Case is ignored in the match; an unknown name throws ArgumentException and a null one
        // throws ArgumentNullException.
        type = (FlowParameterType)Enum.Parse(typeof(FlowParameterType), dto.Type, true);
        name = dto.Name;
        description = dto.Description;
        value = dto.Value;
        // Accepts "true" or "false" in any case, maps null to false and throws FormatException on
        // any other text.
        isRequired = Convert.ToBoolean(dto.IsRequired);
        domainType = (FlowParameterDomainType)Enum.Parse(typeof(FlowParameterDomainType), dto.DomainType, true);
        values = dto.Values;
    }

    public string Id => id;

    public FlowParameterType Type => type;

    public string Name => name;

    public string Description => description;

    public string Value => value;

    public bool IsRequired => isRequired;

    public FlowParameterDomainType DomainType => domainType;

    public string[] Values => values;
}
