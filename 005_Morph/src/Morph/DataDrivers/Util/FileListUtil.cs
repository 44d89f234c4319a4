/*
 * Reads one text field of a Dataset as a list of file references and checks it row by row. Every
 * other method builds on GetFilePathsFromDataset and adds one of three steps: resolving each value
 * against the project file path, rejecting values that contain a directory separator, or a
 * duplicate check through FindFirstDuplicate. Each method either returns an array with one entry
 * per row, in row order, or throws at the first row that fails a check.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.DataDrivers.Util
{
    /// <summary>
    /// Contains triage utils to import file lists
    /// from file system to another dataset
    /// </summary>
    public static class FileListUtil
    {
        /// <summary>
        /// Returns an array strings by column name
        /// </summary>
        /// <param name="dataset">Dataset to import from</param>
        /// <param name="fieldName">Field name to use values from</param>
        public static string[] GetFilePathsFromDataset(Dataset dataset, string fieldName)
        {
            // The result array has exactly one slot per row, so a field with zero rows yields an
            // empty array rather than an error.
            var field = dataset.GetField(fieldName);
            var values = new string[field.Length];
            for (int rowIndex = 0; rowIndex < field.Length; rowIndex++)
            {
                var cell = field[rowIndex];
                // Every cell must be text; any other cell kind aborts the whole read at that row
                // instead of being skipped.
                if(cell is not Cell.Text)
                {
                    throw new Exception($"The value in field {StringUtil.InBrackets(fieldName)} should be text, but {cell} found.");
                }
                var value = cell.Content;
                // Whitespace-only values count as empty: for rows "a.csv", "  ", the second row
                // throws and nothing is returned.
                if(string.IsNullOrWhiteSpace(value))
                {
                    throw new Exception($"The value in field {StringUtil.InBrackets(fieldName)} cannot be empty.");
                }
                values[rowIndex] = value;
            }
            return values;
        }

        /// <summary>
        /// Returns an array of file paths, ensuring
        /// no path is duplicated
        /// </summary>
        public static string[] GetUniqueFilePathsFromDataset(Dataset dataset, string fieldName)
        {
            var paths = GetFilePathsFromDataset(dataset, fieldName);
            // A null result means every value is distinct; any non-null result is taken as the
            // repeated value and put into the message.
            var dup = paths.FindFirstDuplicate();
            if(dup != null)
            {
                throw new Exception($"Field {StringUtil.InBrackets(fieldName)} contains duplicate absolute path {dup}");
            }
            return paths;
        }

        public static string[] GetAbsoluteFilePathsFromDataset(Dataset dataset, string fieldName, Project project)
        {
            // Each raw value is passed with project.FilePath to ContractsUtil.GetFullPath, and the
            // results keep the row order of the field.
            var paths = GetFilePathsFromDataset(dataset, fieldName);
            var absolutePaths = new string[paths.Length];
            for(int i = 0;  i < paths.Length; i++)
            {
                absolutePaths[i] = ContractsUtil.GetFullPath(paths[i], project.FilePath);
            }
            return absolutePaths;
        }

        public static string[] GetUniqueAbsoluteFilePathsFromDataset(Dataset dataset, string fieldName, Project project)
        {
            var absolutePaths = GetAbsoluteFilePathsFromDataset(dataset, fieldName, project);
            // The duplicate check runs on the resolved paths, not on the raw cell text, so values
            // written differently are compared only after resolution.
            var dup = absolutePaths.FindFirstDuplicate();
            if (dup != null)
            {
                throw new Exception($"Field {StringUtil.InBrackets(fieldName)} contains duplicate absolute path {dup}");
            }
            return absolutePaths;
        }

        /// <summary>
        /// Get file name list from a dataset
        /// </summary>
        public static string[] GetFileNamesFromDataset(Dataset dataset, string fieldName)
        {
            var paths = GetFilePathsFromDataset(dataset, fieldName);
            // Both separators are rejected whatever the runtime, so "in/a.csv" and "in\\a.csv"
            // both throw while "a.csv" passes.
            for(int i =0; i < paths.Length; i++)
            {
                // '/' just for linux runtime, '\\' for windows
                if(paths[i].Contains("/") || paths[i].Contains("\\"))
                {
                    throw new Exception($"Field {StringUtil.InBrackets(fieldName)} must be a file name not a path, but found {paths[i]}");
                }
            }
            return paths;
        }

        public static string[] GetUniqueFileNamesFromDataset(Dataset dataset, string fieldName)
        {
            var names = GetFileNamesFromDataset(dataset, fieldName);
            // Duplicates are looked for only after the separator check has passed for every row.
            var dup = names.FindFirstDuplicate();
            if (dup != null)
            {
                throw new Exception($"Field {StringUtil.InBrackets(fieldName)} contains duplicate absolute path {dup}");
            }
            return names;
        }
    }
}
