using System;
using System.IO;

/// <summary>
/// Follows a Windows shortcut (.lnk) that the user drops or opens to the file it points at, through the shell's
/// own shortcut reader (WScript.Shell); any other path, or a shortcut the shell cannot read (no shell on this
/// system), is returned as it is.
/// </summary>
internal static class ShortcutHelper
{
    public static string ResolveShortcut(string path)
    {
        if (string.IsNullOrEmpty(path) || !string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        Type shellType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("WScript.Shell") : null;
        if (shellType == null)
        {
            return path;
        }

        dynamic shell = Activator.CreateInstance(shellType);
        string target = shell.CreateShortcut(path).TargetPath;
        return string.IsNullOrEmpty(target) ? path : target;
    }
}
