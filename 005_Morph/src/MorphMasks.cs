/// <summary>
/// File name masks and extensions of the work folder files.
/// </summary>
internal static class MorphMasks
{
    public static class Extension
    {
        public const string LUA = ".lua";
    }
}
