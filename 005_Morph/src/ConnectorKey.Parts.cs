/// <summary>
/// The parts of a <see cref="ConnectorKey"/> under the names its users read them by (QueryTextBuilder and
/// SharePointListDriver: the field key, its original-case key, the column title).
/// </summary>
internal static class ConnectorKeyParts
{
    public static string GetFirstPart(this ConnectorKey key) => key.FirstPart;

    public static string GetSecondPart(this ConnectorKey key) => key.SecondPart;

    public static string GetThirdPart(this ConnectorKey key) => key.ThirdPart;
}
