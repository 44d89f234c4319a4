namespace Workbench
{
    /// <summary>
    /// Accessor of the hidden strings the Workbench panels read (ResourceKeys.Get): returns a marker made from
    /// the id alone ("_" + id); no text is decoded.
    /// </summary>
    internal static class ResourceKeys
    {
        public static string Get(int id) => "_" + id;
    }
}
