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
        Bottom = 2
    }
}
