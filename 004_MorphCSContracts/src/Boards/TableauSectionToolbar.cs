using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    /// <summary>
    /// Hidden is 0, so by default there is no toolbar.
    /// </summary>
    public enum TableauSectionToolbar
    {
        [Description("Hidden")]
        Hidden = 0,
        [Description("Top")]
        Top = 1,
        [Description("Bottom")]
        Bottom = 2,
        // The toolbar setting another version of the board client reads and writes (a new value after the last).
        [Description("Always")]
        Always = 3
    }
}
