using System.IO;
using System.Reflection;

namespace Morph.CSContracts.Util;

/// <summary>
/// Reads resources embedded in an assembly.
/// </summary>
public static class ReflectionUtil
{
    /// <summary>
    /// The text of the embedded resource of the given full name (default namespace, folders and file name
    /// joined by dots), read as UTF-8; null when the assembly holds no resource of that name.
    /// </summary>
    public static string GetEmbeddedResourceString(Assembly assembly, string resourceName)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return null;
        }
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
