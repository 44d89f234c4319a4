/*
 * Normalizes a path string to forward slashes and trimmed whitespace, strips one leading and one
 * trailing separator, then re-adds them according to the flags.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    public static class NixBasedPathUtil
    {
        public static string PreparePath(string path, bool addEndSeparator, bool addStartSlash, bool pathCanBeEmpty)
        {
            var p1 = String.IsNullOrEmpty(path) ? String.Empty : path;
            var p2 = p1.Replace('\\', '/');
            var p3 = p2.Trim();
            // A trimmed value of two or more characters made only of slashes, such as "//", is
            // returned unchanged, skipping all flag handling.
            if (p3.Length > 1 && String.Equals(p3.Trim(new char[] { '/' }), String.Empty)) return p3;
            var p4 = p3.StartsWith(FormatStringSource.awh(-1288342811)) ? p3.Substring(1) : p3;
            var p5 = p4.EndsWith(FormatStringSource.awh(-1288342811)) ? p4.Substring(0, p4.Length - 1) : p4;
            if (p5.Length > 0)
            {
                var p6 = addStartSlash ? FormatStringSource.awh(-1288342811) + p5 : p5;
                return addEndSeparator ? p6 + FormatStringSource.awh(-1288342811) : p6;
            }
            else if (pathCanBeEmpty) return String.Empty;
            return FormatStringSource.awh(-1288342811);
        }
    }
}
