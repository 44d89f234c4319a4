/*
 * Reads the pagination block of a paged REST API reply and works out how many pages the result
 * spans.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct Pagination
{
    public int PageNumber;
    public int PageSize;
    public int TotalAvailable;

    public static Pagination Parse(XDocument doc)
    {
        XNamespace ns = doc.Root.GetDefaultNamespace();
        XElement p = doc.Root.Element(ns + "pagination");
        Pagination d;
        d.PageNumber = int.Parse(p.Attribute("pageNumber").Value);
        d.PageSize = int.Parse(p.Attribute("pageSize").Value);
        d.TotalAvailable = int.Parse(p.Attribute("totalAvailable").Value);
        return d;
    }

    public int LastPageNumber()
    {
        // Ceiling division: 250 items at 100 per page gives (250 + 99) / 100 = 3, and 0 items
        // gives 0. Only the addition is checked for overflow; a PageSize of 0 throws
        // DivideByZeroException.
        return checked(TotalAvailable + PageSize - 1) / PageSize;
    }
}
