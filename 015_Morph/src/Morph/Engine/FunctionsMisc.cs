namespace Morph.Engine
{
    using System;
    using System.IO;
    using Microsoft.FSharp.Core;
    using Morph.DataServices;
    using Morph.FSContracts;

    /// <summary>
    /// Generic utility functions.
    /// </summary>
    internal static class FunctionsMisc
    {
        #region Private fields
        private static MurMurHash3 hasher = new();    // hasher

        #endregion
        #region Private functions

        /// <summary>
        /// Cell ternary operation.
        /// </summary>
        /// <param name="test">Cell to test.</param>
        /// <param name="whenTrue">Cell to return if first cell is boolean and true.</param>
        /// <param name="whenFalse">Cell to return if first cell is boolean and false.</param>
        /// <returns>Result of operation, or Error if first cell is not boolean.</returns>
        internal static Cell IfThenElse(Cell test, Cell whenTrue, Cell whenFalse) => test switch
            {
                Cell.Boolean flag => flag.Item ? whenTrue : whenFalse,
                _ => Cell.NewError("Not boolean"),
            };

        /// <summary>
        /// Cell binary operation.
        /// </summary>
        /// <param name="test">Cell to test.</param>
        /// <param name="whenTrue">Cell to return if first cell is boolean and true.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IfThen(Cell test, Cell whenTrue) => test switch
            {
                Cell.Boolean flag => flag.Item ? whenTrue : Cell.Nothing,
                _ => Cell.NewError("Not boolean"),
            };

        /// <summary>
        /// Return the second cell if the first cell is Nothing or empty text, otherwise the first cell.
        /// </summary>
        /// <param name="value">First cell.</param>
        /// <param name="fallback">Second cell.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IfBlank(Cell value, Cell fallback) => value switch
            {
                { IsNothing: true } => fallback,
                Cell.Text t when t.Item.Length == 0 => fallback,
                _ => value,
            };

        /// <summary>
        /// Check whether cell is Nothing or empty text.
        /// </summary>
        /// <param name="value">First cell.</param>
        /// <returns>True or False.</returns>
        internal static Cell IsBlank(Cell value) => value switch
            {
                { IsNothing: true } => Cell.NewBoolean(true),
                Cell.Text t when t.Item.Length == 0 => Cell.NewBoolean(true),
                _ => Cell.NewBoolean(false),
            };

        /// <summary>
        /// Check Error.
        /// </summary>
        /// <param name="value">First cell.</param>
        /// <returns>True or False.</returns>
        internal static Cell IsError(Cell value) => value switch
            {
                Cell.Error => Cell.NewBoolean(true),
                _ => Cell.NewBoolean(false),
            };

        /// <summary>
        /// Return the second cell if the first cell is an error, otherwise the first cell.
        /// </summary>
        /// <param name="value">First cell.</param>
        /// <param name="fallback">Second cell, the result if the first cell is an error.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IfError(Cell value, Cell fallback) => value switch
            {
                Cell.Error => fallback,
                _ => value,
            };

        /// <summary>
        /// Check Number.
        /// </summary>
        /// <param name="value">Cell to test.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IsNumber(Cell value) => value switch
            {
                Cell.Number => Cell.NewBoolean(true),
                _ => Cell.NewBoolean(false),
            };

        /// <summary>
        /// Check Text.
        /// </summary>
        /// <param name="value">Cell to test.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IsText(Cell value) => value switch
            {
                Cell.Text => Cell.NewBoolean(true),
                _ => Cell.NewBoolean(false),
            };

        /// <summary>
        /// Check Boolean.
        /// </summary>
        /// <param name="value">Cell to test.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell IsBoolean(Cell value) => value switch
            {
                Cell.Boolean => Cell.NewBoolean(true),
                _ => Cell.NewBoolean(false),
            };

        /// <summary>
        /// Convert to text.
        /// </summary>
        /// <param name="value">Cell to test.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell ToText(Cell value) => Cell.NewText(value.Content);

        /// <summary>
        /// Convert to number.
        /// </summary>
        /// <param name="value">Cell to test.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell ToNumber(Cell value) => value switch
            {
                Cell.Number => value,
                Cell.Boolean b when b.Item => Cell.NewNumber(-1.0m),
                Cell.Boolean => Cell.NewNumber(0m),
                Cell.Text t when Decimal.TryParse(t.Item, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out Decimal result) => Cell.NewNumber(result),
                Cell.Text t => Cell.NewError($"Could not convert {t.Item} to number"),
                _ => Cell.NewError($"Could not convert {value.ToString()} to number"),
            };

        /// <summary>
        /// Find the one-based position of text item 'search' in text 'text' using delimiter 'delimiter'. Return 0 if not found.
        /// </summary>
        /// <param name="search">Text to find.</param>
        /// <param name="text">Text.</param>
        /// <param name="delimiter">Delimiter.</param>
        /// <returns>Number index.</returns>
        internal static Cell IndexOfItem(Cell search, Cell text, Cell delimiter)
        {
            // All three arguments are converted to text, so a number can be searched for in a list
            // of numbers written as text.
            string find = search.ConvertToCell_Text();
            string content = text.ConvertToCell_Text();
            string separator = delimiter.ConvertToCell_Text();
            // FindIndex gives -1 when nothing matches, so adding 1 yields the one-based position
            // or 0. Only the first match counts. For example, "b" in "a,b,c,b" with "," gives 1 +
            // 1 = 2.
            int match = Array.FindIndex(content.Split(new[] { separator }, StringSplitOptions.None), x => x == find) + 1;
            return Cell.NewNumber(Convert.ToDecimal(match));
        }

        /// <summary>
        /// Find a text item 'search' in text 'text' using delimiter 'delimiter'. Return True if found. Return False if not.
        /// </summary>
        /// <param name="search">Text to find.</param>
        /// <param name="text">Text.</param>
        /// <param name="delimiter">Delimiter.</param>
        /// <returns>True or False.</returns>
        internal static Cell ContainsItem(Cell search, Cell text, Cell delimiter)
        {
            // As in IndexOfItem, the arguments are converted to text before splitting.
            string find = search.ConvertToCell_Text();
            string content = text.ConvertToCell_Text();
            string separator = delimiter.ConvertToCell_Text();
            // This uses the same split and comparison as IndexOfItem. The result is true exactly
            // when IndexOfItem would return a non-zero position.
            return Cell.NewBoolean(Array.Exists(content.Split(new[] { separator }, StringSplitOptions.None), x => x == find));
        }

        /// <summary>
        /// Get Nth item in list.
        /// </summary>
        /// <param name="index">Number.</param>
        /// <param name="text">Text.</param>
        /// <param name="delimiter">Delimiter.</param>
        /// <returns>Text, or Nothing if the list is shorter.</returns>
        internal static Cell GetItem(Cell index, Cell text, Cell delimiter) => index switch
            {
                Cell.Number n when n.Item.ConvertToCell_Integer() is FSharpOption<int> w && w.Value > 0 => _get(text.ConvertToCell_Text(), delimiter.ConvertToCell_Text(), w.Value),
                _ => Cell.NewError("Must be Number"),
            };

        /// <summary>
        /// Cell to error.
        /// </summary>
        /// <param name="message">Error cell.</param>
        /// <returns>Result of operation.</returns>
        internal static Cell ToError(Cell message)
        {
            // The message cell is converted to text first, so a number or boolean can also become
            // an error message.
            string text = message.ConvertToCell_Text();
            // A blank or whitespace-only message is replaced with a fixed text, so every Error
            // produced here carries a readable message.
            return string.IsNullOrWhiteSpace(text) ? Cell.NewError("Unspecified error.") : Cell.NewError(text);
        }

        /// <summary>
        /// Get filename without extension.
        /// </summary>
        /// <param name="fileName">Full filename.</param>
        /// <returns>Nothing or Text cell.</returns>
        internal static Cell GetFileNameWithoutExtension(Cell fileName) => fileName switch
            {
                { IsNothing: true } => Cell.Nothing,
                Cell.Text t => _getFilenameWithoutExt(t.Item),
                _ => Cell.NewError("Not Text."),
            };

        /// <summary>
        /// Combine two paths.
        /// </summary>
        /// <param name="path1">Path.</param>
        /// <param name="path2">Path.</param>
        /// <returns>Text cell with the full combined path, or Error.</returns>
        internal static Cell CombinePaths(Cell path1, Cell path2) => _getCombinedPath(path1.ConvertToCell_Text(), path2.ConvertToCell_Text());

        /// <summary>
        /// Get containing directory for file name or path.
        /// </summary>
        /// <param name="fileName">Full filename.</param>
        /// <returns>Nothing or Text cell.</returns>
        internal static Cell GetDirectory(Cell fileName) => fileName switch
            {
                { IsNothing: true } => Cell.Nothing,
                Cell.Text t => _getDirectory(t.Item),
                _ => Cell.NewError("Not Text."),
            };

        /// <summary>
        /// Get whether a path is rooted.
        /// </summary>
        /// <param name="path">A text cell, the path.</param>
        /// <returns>True or False or Error.</returns>
        internal static Cell IsRootedPath(Cell path) => path switch
            {
                Cell.Text t => _getIsRootedPath(t.Item),
                _ => Cell.NewError("Not Text."),
            };

        /// <summary>
        /// Get extension.
        /// </summary>
        /// <param name="fileName">Full filename.</param>
        /// <returns>Nothing or Text cell.</returns>
        internal static Cell GetExtension(Cell fileName) => fileName switch
            {
                { IsNothing: true } => Cell.Nothing,
                Cell.Text t => _getExtension(t.Item),
                _ => Cell.NewError("Not Text."),
            };

        /// <summary>
        /// This helper expects an index of 1 or more. The caller enforces that before calling it.
        /// </summary>
        private static Cell _get(string text, string delimiter, int index)
        {
            // Empty items are kept, so positions count every delimiter. In "a,,c", item 3 is "c".
            string[] items = text.Split(new[] { delimiter }, StringSplitOptions.None);
            // The index is one-based and the caller has already rejected values below 1. The
            // length check keeps items[index - 1] in range. For "a;b", index 2 gives "b" and index
            // 3 gives Nothing.
            return items.Length >= index ? Cell.NewText(items[index - 1]) : Cell.Nothing;
        }

        private static Cell _getFilenameWithoutExt(string fileName)
        {
            try
            {
                // Only the final name part is kept, and its last extension is removed.
                // "dir\archive.tar.gz" gives "archive.tar".
                return Cell.NewText(Path.GetFileNameWithoutExtension(fileName));
            }
            catch (Exception)
            {
                // Exceptions from the path call are caught and turned into an Error cell, which
                // shares its message with the non-text case.
                return Cell.NewError("Not Text.");
            }
        }

        private static Cell _getCombinedPath(string path1, string path2)
        {
            try
            {
                // Combine drops path1 when path2 is rooted. GetFullPath resolves a relative result
                // against the process's current directory and collapses "." and "..". For example,
                // "C:\data" with "..\out" gives "C:\out".
                return Cell.NewText(Path.GetFullPath(Path.Combine(path1, path2)));
            }
            catch (Exception)
            {
                // Any exception from Combine or GetFullPath becomes an Error cell instead of
                // escaping into the engine.
                return Cell.NewError("Invalid path.");
            }
        }

        private static Cell _getDirectory(string fileName)
        {
            try
            {
                // GetDirectoryName returns null for a root such as "C:\". The null is mapped to
                // empty text so that this branch always yields a Text cell.
                return Cell.NewText(Path.GetDirectoryName(fileName) ?? string.Empty);
            }
            catch (Exception)
            {
                // Path methods throw on some malformed input. Each such exception is reported as
                // an Error cell.
                return Cell.NewError("Not Text.");
            }
        }

        private static Cell _getIsRootedPath(string path)
        {
            try
            {
                // The result only reflects the shape of the path and does not touch the file
                // system. "C:\x" and "\x" are rooted, while "x\y" is not.
                return Cell.NewBoolean(Path.IsPathRooted(path));
            }
            catch (Exception)
            {
                // A path that Path.IsPathRooted rejects with an exception becomes an Error cell,
                // not false.
                return Cell.NewError("Invalid path.");
            }
        }

        private static Cell _getExtension(string fileName)
        {
            try
            {
                // The extension includes its leading dot, so "report.csv" gives ".csv". A name
                // without a dot gives empty text, not Nothing.
                return Cell.NewText(Path.GetExtension(fileName));
            }
            catch (Exception)
            {
                // A failure from GetExtension is turned into an Error cell, so callers always get
                // a cell back.
                return Cell.NewError("Not Text.");
            }
        }
        #endregion
    }
}
