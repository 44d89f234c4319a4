namespace Morph.Server.BusinessLogic.Boards.SpeedDial;

/// <summary>
/// Represents a specialized <see cref="SpeedDialCatalogItem"/>-based section for a <see cref="BoardEntity"/>.
/// </summary>
public class SpeedDialSection : BoardSection, ISectionWithRowCount
{
    /// <summary>
    /// The number of rows of buttons to show.
    /// </summary>
    public int? RowCount { get; set; }

    ///<inheritdoc/>
    public int ItemsInRow => 3; //hard-code to 3 buttons per row (tightly packed)
}
