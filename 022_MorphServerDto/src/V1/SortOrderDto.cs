namespace Morph.Server.Dto.V1;

/// <summary>
/// The sort direction a list request asks for.
/// </summary>
public enum SortOrderDto
{
    Ascending,
    Descending
}
