/*
 * Turns an error parsed from a REST API reply into an exception exposing its code, summary and
 * detail, passed on to the three-argument constructor.
 */
using Morph.DataDrivers.Tableau.RestApi.DTO;

namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

public partial class TableauServerRestApiException : Exception
{
    private readonly string code;
    private readonly string summary;
    private readonly string detail;

    public TableauServerRestApiException(Error error)
        : this(error.Code, error.Summary, error.Detail)
    {
    }

    public string Code => code;

    public string Summary => summary;

    public string Detail => detail;
}
