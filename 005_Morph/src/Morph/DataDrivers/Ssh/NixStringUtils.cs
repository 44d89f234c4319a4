using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Ssh
{
    /// <summary>
    /// Text helpers for the Unix side of an SSH session: the remote shell reads commands with "\n"
    /// line ends, and its output is split into lines on "\n".
    /// </summary>
    public static class NixStringUtils
    {
        public const string NewLine = "\n";

        /// <summary>
        /// Replaces Windows ("\r\n") and old Mac ("\r") line ends with "\n".
        /// </summary>
        public static string ToUnixNewLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("\r\n", NewLine).Replace("\r", NewLine);
        }

        /// <summary>
        /// Splits text into its lines. A "\r" before the "\n" is dropped with it, and a final line
        /// end does not make an empty last line, so "a\nb\n" gives "a" and "b", and "" gives none.
        /// </summary>
        public static IEnumerable<string> SplitByNewLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Array.Empty<string>();
            var lines = new List<string>(text.Split('\n'));
            if (lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i].EndsWith("\r", StringComparison.Ordinal))
                    lines[i] = lines[i].Substring(0, lines[i].Length - 1);
            }
            return lines;
        }
    }
}
