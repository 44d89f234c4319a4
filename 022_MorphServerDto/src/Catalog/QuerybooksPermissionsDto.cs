/*
 * Carries three independent flags for viewing, modifying and saving querybooks.
 */
namespace Morph.Server.Dto.Catalog;

public class QuerybooksPermissionsDto
{
    public bool CanView { get; set; }
    public bool CanModify { get; set; }
    public bool CanModifyAndSave { get; set; }
}
