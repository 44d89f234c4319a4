namespace Morph.Server.BusinessLogic.Model.Pagination;

/// <summary>
/// Which way a cursor continues from its keyset; Next is the default.
/// </summary>
public enum CursorDirection
{
	Next = 0,
	Previous = 1
}
