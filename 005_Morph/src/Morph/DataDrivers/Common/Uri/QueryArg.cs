/*
 * Enumerates query argument names. Since none has an explicit value, inserting or reordering
 * members renumbers those after it.
 */
namespace Morph.DataDrivers.Common.Uri;

public enum QueryArg
{
    CompanyDomain,
    Filter,
    Status,
    ApiToken,
    BaseName,
    TableName,
    Start,
    Next,
    Limit,
    Fields,
    Cast,
    Endpoint,
    Id,
    StartDate,
    EndDate,
    Metrics,
    Dimensions,
    Sort,
    Segment,
    RawQuery,
}
