namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

/// <summary>
/// The constructor that the error-reply constructor calls: it keeps the server's error code,
/// summary and detail, and the message shows the summary and detail with the code.
/// </summary>
public partial class TableauServerRestApiException
{
    public TableauServerRestApiException(string code, string summary, string detail)
        : base(BuildMessage(code, summary, detail))
    {
        this.code = code;
        this.summary = summary;
        this.detail = detail;
    }

    private static string BuildMessage(string code, string summary, string detail)
    {
        var text = string.IsNullOrEmpty(detail) ? summary : string.IsNullOrEmpty(summary) ? detail : summary + ": " + detail;
        if (string.IsNullOrEmpty(text))
            text = "The server answered with an error.";
        return string.IsNullOrEmpty(code) ? text : text + " (" + code + ")";
    }
}
