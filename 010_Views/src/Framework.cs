/// <summary>
/// The application the desktop runs as. The Tableau flow parameter list names the list option of a
/// parameter's value editor after it (with the dataset and the flow parameter's name).
/// </summary>
internal static class Framework
{
    /// <summary>
    /// The application's product name (Global.ProductName: the product name of the running program).
    /// </summary>
    public static string Name => Morph.Global.ProductName;
}
