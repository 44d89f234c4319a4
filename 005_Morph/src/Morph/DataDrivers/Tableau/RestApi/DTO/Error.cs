/*
 * Pulls the error block out of a REST API XML reply so callers can tell a failure reply from a
 * normal one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Error
{
    public string Code;
    public string Summary;
    public string Detail;

    public static bool TryParse(XDocument doc, out Error error)
    {
        error = new Error();
        XNamespace ns = doc.Root.GetDefaultNamespace();
        // Only an error element directly under the root counts.
        var errorNode = doc.Root.Element(ns + "error");
        if( null == errorNode )
        {
            return false;
        }
        
        error.Code = errorNode.Attribute("code")?.Value;
        error.Summary = errorNode.Element(ns + "summary")?.Value;
        error.Detail = errorNode.Element(ns + "detail")?.Value;

        if( string.IsNullOrEmpty( error.Code ) || string.IsNullOrEmpty( error.Summary ) || string.IsNullOrEmpty( error.Detail ) )
        {
            // Reset so a reply whose error element has an empty or absent code, summary or detail
            // yields a default Error with false, not a half-filled one.
            error = new Error();
            return false;
        }

        return true;
    }
}
