namespace Morph.CSContracts
{
    /// <summary>
    /// Hidden strings read through Strings.Get(id) and Strings.apm(id): each is the marker made from its id alone
    /// ("_" + id); no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public static string Get(int id) => "_" + id;

        public static string apm(int id) => "_" + id;
    }
}
