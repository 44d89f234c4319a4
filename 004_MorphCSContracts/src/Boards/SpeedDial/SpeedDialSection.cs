/*
 * A board section that holds speed dial items, with an optional row count. AllowedItemTypes lists
 * the item classes the section accepts: server path, URL, catalog and placeholder items.
 */
namespace Morph.CSContracts.Boards.SpeedDial;

public class SpeedDialSection : BoardSectionWithItems
{
    /// <summary>
    /// Null by default, meaning no row count has been given.
    /// </summary>
    private int? _rowCount;

    public SpeedDialSection()
    {
    }

    public int? RowCount
    {
        get
        {
            return _rowCount;
        }
        set
        {
            _rowCount = value;
        }
    }

    /// <summary>
    /// Each read builds a new set of four types, so adding to or removing from the returned set has
    /// no effect on later reads.
    /// </summary>
    public override HashSet<Type> AllowedItemTypes
    {
        get
        {
            HashSet<Type>? val;
            val = new HashSet<Type>();
            val.Add(typeof(SpeedDialServerPathItem));
            val.Add(typeof(SpeedDialUrlItem));
            val.Add(typeof(SpeedDialCatalogItem));
            val.Add(typeof(BoardSectionPlaceholderItem));
            return val;
        }
    }
}
