/// <summary>
/// Resource keys of the item list look: each key is the name of its member.
/// </summary>
internal static class Keys
{
    public const string KLeftLightColor = "KLeftLightColor";
}
