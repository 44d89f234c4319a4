/*
 * Resolves named keywords from formula evaluation into Cell values, wrapped in an F# Result. Most
 * of these values come from the FormulaContext: its project, call stack and caller fields. The
 * others come from process or environment state. system and metaData each lowercase the keyword
 * and switch on it, returning Ok with a text cell, or Ok with Cell.Nothing when the source value
 * is absent or empty. An unknown keyword gives an error result that carries the keyword as passed
 * in. columnExists is a separate predicate that checks whether a name is a key in a column map.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.FSContracts;

using System;
using System.IO;
using System.Linq;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static class SpecialFunctions
    {
        public static FSharpResult<Cell, InvalidFunctionUsageError> system(FormulaContext context, string keyword)
        {
            // The keyword is lowercased before matching, so "Client::Path" and "client::path"
            // reach the same case, while the error branch still reports the caller's original
            // spelling.
            switch (keyword.ToLower())
            {
                case "application::window::title":
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText($"{Environment.UserDomainName}\\{Environment.UserName}"));

                case "application::process::name":
                    // An F# None option is null at runtime, so the null check below maps None to
                    // Cell.Nothing.
                    FSharpOption<string> progName = context.contextUserIdentity;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        progName != null ? Cell.NewText(progName.Value) : Cell.Nothing);

                case "application::script::path":
                    // This case and "application::workflow::directory" both read FilePath; this
                    // one returns it whole, and the directory case returns only its directory
                    // part.
                    string cfp = context.contextProject.FilePath;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        string.IsNullOrEmpty(cfp)
                            ? Cell.Nothing
                            : Cell.NewText(cfp));

                case "application::workflow::path":
                    string ttp = context.contextProject.FileName;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        string.IsNullOrEmpty(ttp)
                            ? Cell.Nothing
                            : Cell.NewText(ttp));

                case "application::workflow::directory":
                    string ftp = context.contextProject.FilePath;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        string.IsNullOrEmpty(ftp)
                            ? Cell.Nothing
                            : Cell.NewText(Path.GetDirectoryName(ftp)));

                case "file::function::infullname":
                    var inleaf = context.contextCallStack;
                    // With an empty call stack there is no current function, so the three
                    // "file::function" cases return Nothing instead of reading a head entry.
                    if (inleaf.IsEmpty) return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.Nothing);
                    var innode = inleaf;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText(innode.HeadOrDefault.ProjectPath));

                case "file::function::infile":
                    var infileleaf = context.contextCallStack;
                    if (infileleaf.IsEmpty) return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.Nothing);
                    var infilenode = infileleaf;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText(Path.GetFileNameWithoutExtension(
                                infilenode.HeadOrDefault.ProjectPath)));

                case "file::function::outfullname":
                    var outleaf = context.contextCallStack;
                    if (outleaf.IsEmpty) return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.Nothing);
                    var outnode = outleaf;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText(outnode.HeadOrDefault.ModuleName));

                case "application::assembly::path":
                    // BaseDirectory usually ends in a separator, and one trailing backslash is
                    // trimmed; for example "C:\app\" becomes "C:\app", and a path without one is
                    // returned unchanged.
                    string ass = AppDomain.CurrentDomain.BaseDirectory;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText(ass.Last() == '\\' ? ass.Substring(0, ass.Length - 1) : ass));

                case "application::working::path":
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.NewText(Environment.CurrentDirectory));

                case "application::time::offset":
                    // The offset is the one in effect now, so it follows daylight saving;
                    // TimeSpan.ToString renders +5:30 as "05:30:00" and −4 hours as "-04:00:00".
                    TimeSpan timeDiff = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        Cell.NewText(timeDiff.ToString()));

                case "system::file::temporarypath":
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.NewText(Path.GetTempPath()));

                case "client::path":
                    // The "client::path" keyword returns the project's AppVersion string, or
                    // Nothing when that string is null or empty.
                    string cp = context.contextProject.AppVersion;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        string.IsNullOrEmpty(cp)
                            ? Cell.Nothing
                            : Cell.NewText(cp));
                default:
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewError(
                        InvalidFunctionUsageError.NewSystemUnknownKeyword(keyword));
            }
        }

        /// <summary>
        /// Only the keys of the map are used, so TViewType can be any value type; the key match is
        /// exact and case-sensitive.
        /// </summary>
        public static Cell columnExists<TViewType>(FSharpMap<string,TViewType> dataset, Cell columnName)
        {
            return columnName.IsText
                ? Cell.NewBoolean(dataset.ContainsKey(((Cell.Text)columnName).Item))
                : Cell.NewError("Und10");
        }

        public static FSharpResult<Cell, InvalidFunctionUsageError> metaData(FormulaContext context, string keyword)
        {
            switch (keyword.ToLower())
            {
                case "path.fullname":
                    var filepath = context.contextCallerTable;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        filepath == null ? Cell.Nothing : Cell.NewText(filepath.Value));
                // The three keywords fall through to the same case, so each returns the caller
                // block value.
                case "path.name":
                case "path.filename":
                case "input::name":
                    var filename = context.contextCallerBlock;
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(
                        filename == null ? Cell.Nothing : Cell.NewText(filename.Value));

                case "input::reader::index":
                    // The caller module is wrapped as text directly, with no Nothing branch.
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewOk(Cell.NewText(context.contextCallerModule));

                default:
                    return FSharpResult<Cell, InvalidFunctionUsageError>.NewError(
                        InvalidFunctionUsageError.NewMetaDataUnknownKeyword(keyword));
            }

        }
    }
}
