namespace Morph.Server.BusinessLogic.Services.OData;

/// <summary>
/// Parsed OData paging window plus optional server-computed next-page link.
/// </summary>
public record struct ODataPage(int Skip, int Count, string? NextLink = null);
