/*
 * Holds a view read from the REST API, built by parsing XML, through the validating constructor,
 * or from a five-item tuple that goes through that constructor. The parse methods fill fields
 * directly and skip the constructor's checks, so a parsed view may have a null ContentUrl,
 * WorkbookId or ProjectId. GetWebViewUrl turns ContentUrl into a workbook/view path.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct View
{
    public string Id;
    public string Name;
    public string ContentUrl;
    public string WorkbookId;
    public string ProjectId;

    /// <summary>
    /// Id, name and contentUrl must be non-empty, else ArgumentException; workbookId and projectId
    /// may be null.
    /// </summary>
    public View( string id, string name, string contentUrl, string workbookId, string projectId )
    {
        if( string.IsNullOrEmpty( id ) )
        {
            throw new ArgumentException( "Argument cannot be null or empty", nameof( id ) );
        }
        if( string.IsNullOrEmpty( name ) )
        {
            throw new ArgumentException( "Argument cannot be null or empty", nameof( name ) );
        }
        if( string.IsNullOrEmpty( contentUrl ) )
        {
            throw new ArgumentException( "Argument cannot be null or empty", nameof( contentUrl ) );
        }
        Id = id;
        Name = name;
        ContentUrl = contentUrl;
        WorkbookId = workbookId;
        ProjectId = projectId;
    }
    
    public static IEnumerable<View> ParseViews(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "view").Select(a => _ParseView(a, ns));
    }

    public static View ParseView(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        // First throws InvalidOperationException when no view element exists.
        return doc.Descendants(ns + "view").Select(a => _ParseView(a, ns)).First();
    }

    public static View _ParseView(XElement e, XNamespace ns)
    {
        View v;
        v.Id = e.Attribute("id").Value;
        v.Name = e.Attribute("name").Value;
        v.ContentUrl = e.Attribute("contentUrl")?.Value;
        var workbook = e.Element(ns + "workbook");
        v.WorkbookId = workbook?.Attribute("id")?.Value;
        var project = e.Element(ns + "project");
        v.ProjectId = project?.Attribute("id")?.Value;
        return v;
    }

    /// <summary>
    /// View's URL in Tableau Server has to correspond to the pattern:
    /// https://some-server.example/#/views/WorkbookContentUrl/ViewContentUrl
    /// </summary>
    public string GetWebViewUrl()
    {
        // Keeps the first and third non-empty segments, so "Sales/sheets/Overview" gives
        // "Sales/Overview". ContentUrl must be set and have at least three segments, else
        // NullReferenceException or IndexOutOfRangeException.
        var p = ContentUrl
            .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        return $"{p[0]}/{p[2]}";
    }
    
    /// <summary>
    /// Implicit conversion from tuple to View struct.
    /// </summary>
    public static implicit operator View( (string, string, string, string, string) tuple) 
        => new View(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
}
