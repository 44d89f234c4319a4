// AllowedExtensions, AllowedExtensionList and IsAllowedExtension, moved unchanged out of MailUtilities.cs (out).
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

internal static partial class MailUtilities
{
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpSet<string> AllowedExtensions
    {
        get
        {
            return NameTables.NameSet;
        }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpList<string> AllowedExtensionList
    {
        get
        {
            return NameTables.Names;
        }
    }

    internal static bool IsAllowedExtension(string fileName)
    {
        // Path.GetExtension keeps the leading dot, so the entries in the allowed set must carry it
        // too, for example ".pdf". ToLower makes the match case-insensitive but uses the current
        // culture. A null fileName fails at ToLower.
        return SetModule.Contains<string>(Path.GetExtension(fileName).ToLower(), AllowedExtensions);
    }
}
