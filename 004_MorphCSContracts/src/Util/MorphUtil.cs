using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Helpers over the project model.
    /// </summary>
    public static partial class MorphUtil
    {
        /// <summary>
        /// Validates every action of the module again (each action's ArePropertiesValid is brought up to date),
        /// after a change that can make actions valid or invalid, such as an added, removed or renamed table or
        /// parameter.
        /// </summary>
        public static void ValidateActionProperties(Module module)
        {
            foreach (Actions.ActionBase action in module.Actions)
            {
                action.ValidateProperties();
            }
        }

        /// <summary>
        /// True for an action disabled by the user or for the current session.
        /// </summary>
        public static bool IsCurrentlyDisabled(ActionEnabledState state)
        {
            return state == ActionEnabledState.Disabled || state == ActionEnabledState.DisabledTemporarily;
        }

        /// <summary>
        /// True for an action enabled by the user or for the current session.
        /// </summary>
        public static bool IsCurrentlyEnabled(ActionEnabledState state)
        {
            return state == ActionEnabledState.Enabled || state == ActionEnabledState.EnabledTemporarily;
        }

        /// <summary>
        /// True for an action the user disabled; only this state is saved with the project.
        /// </summary>
        public static bool IsPersistentlyDisabled(ActionEnabledState state)
        {
            return state == ActionEnabledState.Disabled;
        }

        /// <summary>
        /// The full path a typified path gives: its value (literal, parameter, first cell of a column of the first
        /// input) resolved against the folder of the project file. Throws for an unknown parameter, a missing
        /// column, an empty value and, unless wildcardsAllowed, a value with wildcards (* or ?).
        /// </summary>
        public static string GetTypifiedPathValue(this TypifiedPath path, Project project, ParameterCollection parameters, bool wildcardsAllowed, MetaDataset firstInput = null)
        {
            string value = path.GetPathValue(parameters, firstInput);
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception((path.IsFolder ? "Folder" : "File") + " path is empty.");
            }

            if (!wildcardsAllowed && value.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                throw new Exception("Path " + value + " must not contain wildcards.");
            }

            return ContractsUtil.GetFullPath(value, project?.FilePath);
        }

        /// <summary>
        /// As GetTypifiedPathValue, but null where that throws.
        /// </summary>
        public static string SafeGetTypifiedPathValue(this TypifiedPath path, Project project, ParameterCollection parameters, bool wildcardsAllowed, MetaDataset firstInput = null)
        {
            try
            {
                return GetTypifiedPathValue(path, project, parameters, wildcardsAllowed, firstInput);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when tblCheck is tbl or takes input, directly or through other tables, from tbl; making tbl read
        /// from tblCheck would then close a cycle.
        /// </summary>
        public static bool IsTableCyclicallyDependent(Table tbl, Table tblCheck)
        {
            if (tbl == null || tblCheck == null)
            {
                return false;
            }

            HashSet<Table> seen = new HashSet<Table>();
            Stack<Table> pending = new Stack<Table>();
            pending.Push(tblCheck);
            while (pending.Count > 0)
            {
                Table table = pending.Pop();
                if (ReferenceEquals(table, tbl))
                {
                    return true;
                }

                if (!seen.Add(table))
                {
                    continue;
                }

                foreach (Table input in table.Actions.SelectMany(a => a.Input).Where(i => i != null).Select(i => i.Table))
                {
                    if (input != null && !ReferenceEquals(input, table))
                    {
                        pending.Push(input);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The columns two inputs have in common, each paired with itself, in the first input's order; an empty
        /// collection while either input is not calculated.
        /// </summary>
        public static Actions.MatchingColumnCollection InitializeMatchingColumns(MetaDataset first, MetaDataset second)
        {
            if (!MetaDataset.IsCalculated(first) || !MetaDataset.IsCalculated(second))
            {
                return new Actions.MatchingColumnCollection();
            }

            return new Actions.MatchingColumnCollection(first.Dataset.FieldNames
                .Where(name => MetaDataset.Contains(second, name))
                .Select(name => new Actions.NamePair(name, name)));
        }

        /// <summary>
        /// The names two column lists have in common, each paired with itself, in the first list's order (compared
        /// as written, as the overload over two inputs does).
        /// </summary>
        public static Actions.NamePairCollection InitializeMatchingColumns(IEnumerable<string> first, IEnumerable<string> second)
        {
            var secondNames = new HashSet<string>(second, StringComparer.Ordinal);
            return new Actions.NamePairCollection(first
                .Where(secondNames.Contains)
                .Select(name => new Actions.NamePair(name, name)));
        }

        /// <summary>
        /// name made a clean column name (Sanitizer.sanitizeColumnName) and then, when it stands among
        /// existingNames, given a number suffix until it does not (Sanitizer.Deduplicate).
        /// </summary>
        public static string SanitizeColumnName(string name, IEnumerable<string> existingNames)
        {
            return Morph.DataServices.Sanitizer.Deduplicate(existingNames, Morph.DataServices.Sanitizer.sanitizeColumnName(name));
        }
    }
}
