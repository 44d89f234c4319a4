/*
 * Turns named lookups into Cell values for expression evaluation. GetSpecialValue lowercases a
 * name and checks it against a fixed series of keys. Each match reads one value from the
 * environment, the process, the model's cwz object or the first entry of model.cwu, and an
 * unmatched name throws. IsInSet tests Text cells for membership in a string set. GetActionField
 * maps an optional action to its Table through TableOfAction, then returns the table name, group
 * name or model.cxa.Name according to the field asked for. Unknown fields fail with a formatted
 * message.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;
using Morph.FSContracts;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class SpecialFunctions
    {
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static Cell GetSpecialValue(Model model, string name)
        {
            // Only the lowercased name is compared, so callers' casing does not matter; the
            // original name is kept for the error message.
            string key = name.ToLower();

            if (key == bq.bua(744108183))
            {
                return Cell.NewText(Environment.UserDomainName + bq.bua(744108192) + Environment.UserName);
            }

            string value;
            FSharpList<ModuleLocation> modules;
            ModuleLocation moduleLocation;

            if (key == bq.bua(744121864))
            {
                value = model.cwz.FilePath;
                // A null or empty path yields Nothing rather than an empty Text cell.
                return string.IsNullOrEmpty(value) ? Morph.FSContracts.Cell.Nothing : Morph.FSContracts.Cell.NewText(value);
            }

            if (key == bq.bua(744121882))
            {
                value = model.cwz.FileName;
                return string.IsNullOrEmpty(value) ? Morph.FSContracts.Cell.Nothing : Morph.FSContracts.Cell.NewText(value);
            }

            if (key == bq.bua(744121904))
            {
                value = model.cwz.FilePath;
                // GetDirectoryName drops the last path segment, e.g. "C:\a\b.txt" gives "C:\a".
                return String.IsNullOrEmpty(value) ? Morph.FSContracts.Cell.Nothing : Morph.FSContracts.Cell.NewText(Path.GetDirectoryName(value));
            }

            if (key == bq.bua(744122307))
            {
                modules = model.cwu;

                // Head throws on an empty FSharpList, so the empty case must be handled first.
                if (modules.IsEmpty)
                {
                    return Morph.FSContracts.Cell.Nothing;
                }
                else
                {
                    // Only the first module location is consulted; any further entries are
                    // ignored.
                    moduleLocation = modules.Head;
                    return Morph.FSContracts.Cell.NewText(moduleLocation.ProjectPath);
                }
            }

            if (key == bq.bua(744122322))
            {
                modules = model.cwu;
                
                if (modules.IsEmpty)
                {
                    return Morph.FSContracts.Cell.Nothing;
                }
                else
                {
                    moduleLocation = modules.Head;
                    // For example, "C:\src\App.proj" yields "App".
                    return Morph.FSContracts.Cell.NewText(Path.GetFileNameWithoutExtension(moduleLocation.ProjectPath));
                }
            }

            if (key == bq.bua(744122345))
            {
                modules = model.cwu;
                
                if (modules.IsEmpty)
                {
                    return Morph.FSContracts.Cell.Nothing;
                }
                else
                {
                    moduleLocation = modules.Head;
                    return Morph.FSContracts.Cell.NewText(moduleLocation.ModuleName);
                }
            }

            if (key == bq.bua(744122366))
            {
                value = AppDomain.CurrentDomain.BaseDirectory;
                string directory;
                
                // Trims exactly one trailing backslash, e.g. "C:\app\" becomes "C:\app".
                if (value[value.Length - 1] == '\\')
                    directory = value.Substring(0, value.Length - 1);
                else
                    directory = value;
                
                return Morph.FSContracts.Cell.NewText(directory);
            }

            if (key == bq.bua(744122257))
            {
                return Morph.FSContracts.Cell.NewText(Environment.CurrentDirectory);
            }

            if (key == bq.bua(744122272))
            {
                // The offset is taken for the current instant, so it includes any daylight-saving
                // shift in effect now, e.g. "01:00:00" or "-05:00:00".
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
                return Morph.FSContracts.Cell.NewText(offset.ToString());
            }

            if (key == bq.bua(744122288))
            {
                return Morph.FSContracts.Cell.NewText(Path.GetTempPath());
            }

            if (key == bq.bua(744122302))
            {
                value = model.cwz.AppVersion;
                return String.IsNullOrEmpty(value) ? Morph.FSContracts.Cell.Nothing : Morph.FSContracts.Cell.NewText(value);
            }

            // Any name matching no key above ends here and throws, with the caller's original name
            // appended to the message.
            value = bq.bua(744122198) + name;
            throw new Exception(value);
        }
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static Cell IsInSet(FSharpSet<string> set, Cell cell)
        {
            // Only Text cells are tested; any other cell kind gets an error cell rather than
            // false.
            if (cell is Cell.Text text)
            {
                string item = text.Item;
                return Cell.NewBoolean(set.Contains(item));
            }
            else
            {
                return Cell.NewError(bq.bua(744122114));
            }
        }
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static Cell GetActionField(FSharpOption<ActionBase> action, Model model, string field_name)
        {
            // Bind yields None when the action is None or when its Table is null. F# represents
            // None as null, which the checks below rely on.
            FSharpOption<Table> table = OptionModule.Bind<ActionBase, Table>(new TableOfAction(), action);
            string field_name_lower = field_name.ToLower();

            if (field_name_lower == bq.bua(744122160))
            {
                if (table == null)
                {
                    return Cell.Nothing;
                }

                Table actionTable = table.Value;
                return Cell.NewText(actionTable.Name);
            }

            // Three different keys all return the table's group name.
            if (field_name_lower == bq.bua(744121540)
                || field_name_lower == bq.bua(744121560)
                || field_name_lower == bq.bua(744121578))
            {
                if (table == null)
                {
                    return Cell.Nothing;
                }

                Table actionTable = table.Value;
                return Cell.NewText(actionTable.GroupName);
            }

            // This field reads only the model, so it works even when no action was supplied.
            if (field_name_lower == bq.bua(744121598))
            {
                return Cell.NewText(model.cxa.Name);
            }

            // An unknown field name is formatted into a message and raised as a failure, so this
            // path never returns a Cell.
            return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Cell>, Cell>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Cell>, Unit, string, Cell, string>(bq.bua(744121493))).Invoke(field_name);
        }
    
        /// <summary>
        /// Function object passed to Option.Bind that converts an action's possibly null Table into
        /// an F# option.
        /// </summary>
        [Serializable]
        internal sealed class TableOfAction : FSharpFunc<ActionBase, FSharpOption<Table>>
        {
            [DebuggerNonUserCode]
            internal TableOfAction()
            {
            }

            public override FSharpOption<Table> Invoke(ActionBase action)
            {
                Table tab = action.Table;

                if (tab != null)
                {
                    return FSharpOption<Table>.Some(tab);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
