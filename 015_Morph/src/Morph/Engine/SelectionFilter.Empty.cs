namespace Morph.Engine
{
    /// <summary>
    /// This class declares no members, so it neither filters nor selects anything.
    /// </summary>
    public static partial class SelectionFilter
    {
    }
}
