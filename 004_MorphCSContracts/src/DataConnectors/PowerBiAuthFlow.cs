namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the Power BI connector gets its token: the user signs in, or the application signs in with its secret.
    /// </summary>
    public enum PowerBiAuthFlow
    {
        Interactive,
        ApplicationSecret
    }
}
