namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// Formats used when ids are put into Power BI REST API paths.
/// </summary>
public static class PowerBiUrlConstants
{
    /// <summary>Guid format of ids in paths: 32 digits with hyphens.</summary>
    public const string IdUrlUrlDataType = "D";
}

/// <summary>
/// Names shared by the Power BI REST API requests.
/// </summary>
public static class PowerBiCommonConstants
{
    /// <summary>OData paging parameter: number of items to skip.</summary>
    public const string QueryParameterNameSkip = "$skip";

    /// <summary>OData paging parameter: most items to return.</summary>
    public const string QueryParameterNameTop = "$top";
}
