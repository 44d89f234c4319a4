/*
 * Sets where a Tableau board section shows its toolbar: hidden, top or bottom.
 */
namespace Morph.Server.BusinessLogic.Boards.Tableau;

public enum TableauSectionToolbar
{
    Hidden,
    Top,
    Bottom
}
