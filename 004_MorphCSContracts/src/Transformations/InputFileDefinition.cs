/*
 * Describes where a transformation's input files come from, using one of four modes: a single
 * path, a folder plus a chosen list of names, a folder plus search criteria, or a column of the
 * owning action's first input dataset. Every method branches on Mode in the same way, so parameter
 * collection, validation, XML reading and saving, documentation and file resolution only look at
 * the fields belonging to the current mode. Read and Save are paired: Save writes only the current
 * mode's elements and attributes, and Read restores them under the same names. GetFiles and
 * GetFirstFile turn the definition into absolute paths against a Project, scanning only the top
 * level of the folder in search mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.IO;
using System.Text.RegularExpressions;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Holds the settings for all four modes at once, but only those matching Mode are persisted,
    /// validated or used; switching Mode does not clear the other fields.
    /// </summary>
    public class InputFileDefinition : IXmlPersistable
    {
        private InputFileDefinitionMode mode;
        private InputFileSearchMode searchMode;
        private bool includeFilePaths;
        /// <summary>
        /// Both path fields start as non-null instances so that Read, Clone and Equals can call
        /// into them even when a constructor never assigned them.
        /// </summary>
        private TypifiedPath fileName = new TypifiedPath();
        private TypifiedPath folderPath = new TypifiedPath(true);
        private StringCollection fileNames = new StringCollection();
        private string searchString = string.Empty;
        private string searchExtension = string.Empty;
        private string columnName = string.Empty;
        /// <summary>
        /// Set only through SetAction from the constructors and exposed read-only; in ListOfFiles
        /// mode its first input dataset supplies the file paths.
        /// </summary>
        private ActionBase action;

        /// <summary>
        /// Delegates with an empty file name; Mode keeps the enum's default value until set.
        /// </summary>
        public InputFileDefinition(ActionBase action)
            : this(action, string.Empty)
        {
        }

        public InputFileDefinition(ActionBase action, string fileName)
        {
            this.SetAction(action);
            FileName = new TypifiedPath(fileName, false);
        }

        /// <summary>
        /// The only constructor that sets Mode; it selects MultipleSelect because it receives a
        /// folder and a list of names.
        /// </summary>
        public InputFileDefinition(ActionBase action, string folderPath, IEnumerable<string> fileNames)
        {
            this.SetAction(action);
            FolderPath = new TypifiedPath(folderPath, true);
            FileNames = new StringCollection(fileNames);
            Mode = InputFileDefinitionMode.MultipleSelect;
        }

        public InputFileDefinitionMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public TypifiedPath FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public TypifiedPath FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        public StringCollection FileNames
        {
            get { return fileNames; }
            set { fileNames = value; }
        }

        public string SearchString
        {
            get { return searchString; }
            set { searchString = value; }
        }

        public string SearchExtension
        {
            get { return searchExtension; }
            set { searchExtension = value; }
        }

        public InputFileSearchMode SearchMode
        {
            get { return searchMode; }
            set { searchMode = value; }
        }

        public bool IncludeFilePaths
        {
            get { return includeFilePaths; }
            set { includeFilePaths = value; }
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public ActionBase Action
        {
            get { return action; }
        }

        private void SetAction(ActionBase a)
        {
            action = a;
        }

        /// <summary>
        /// Only ListOfFiles mode adds a name, the dataset column holding the paths; other modes
        /// leave the list untouched.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                names.Add(ColumnName);
            }
        }

        /// <summary>
        /// Single mode reports parameters used in FileName, both multiple modes those in
        /// FolderPath, and ListOfFiles reports none.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                FileName.CollectParameterNames(names);
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                FolderPath.CollectParameterNames(names);
            }
        }

        /// <summary>
        /// Errors are appended to res with a label per mode ("Input file", "Input folder", "File
        /// column name"); search criteria and the file name list are not checked here.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                FileName.ValidateProperties(res, "Input file", true, parameters);
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                FolderPath.ValidateProperties(res, "Input folder", true, parameters);
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                ValidationUtil.ValidateColumnName(res, ColumnName, "File column name");
            }
        }

        public void Read(XElement data)
        {
            // A missing "mode" attribute falls back to Single, so Single-mode elements read
            // correctly whether or not the attribute was written.
            Mode = XmlUtil.GetXAttributeEnumValue(data, "mode", InputFileDefinitionMode.Single);

            if (Mode == InputFileDefinitionMode.Single)
            {
                FileName.Read(data.Element("file_name"));
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                FolderPath.Read(data.Element("folder"));
                // Both multiple modes share the folder element and the "include_paths" flag, which
                // defaults to false when absent.
                IncludeFilePaths = XmlUtil.GetXAttributeBoolValue(data, "include_paths", false);
                if (Mode == InputFileDefinitionMode.MultipleSelect)
                {
                    FileNames.Read(data.Element("file_names"));
                }
                else
                {
                    // The search text and extension are stored under "include_string" and
                    // "exclude_extension", the same names Save writes; the search mode falls back
                    // to PlainText.
                    SearchString = XmlUtil.GetXAttributeValue(data, "include_string", true, false);
                    SearchExtension = XmlUtil.GetXAttributeValue(data, "exclude_extension", true, false);
                    SearchMode = XmlUtil.GetXAttributeEnumValue(data, "search_mode", InputFileSearchMode.PlainText);
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                ColumnName = XmlUtil.GetXAttributeValue(data, "dataset_column_name", true, false);
                IncludeFilePaths = XmlUtil.GetXAttributeBoolValue(data, "include_paths", false);
            }
        }

        /// <summary>
        /// No cross-references need resolving, so there is nothing to do after Read.
        /// </summary>
        public void ReadReferences(XElement data, Project proj)
        {
            // Do nothing
        }

        public XElement Save(string name)
        {
            // The mode is always written first because Read uses it to decide which other nodes to
            // look for.
            var data = new XElement(name, new XAttribute("mode", Mode));

            if (Mode == InputFileDefinitionMode.Single)
            {
                data.Add(FileName.Save("file_name"));
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                data.Add(FolderPath.Save("folder"), new XAttribute("include_paths", IncludeFilePaths));
                if (Mode == InputFileDefinitionMode.MultipleSelect)
                {
                    data.Add(FileNames.Save("file_names"));
                }
                else
                {
                    data.Add(new XAttribute("include_string", SearchString));
                    data.Add(new XAttribute("exclude_extension", SearchExtension));
                    data.Add(new XAttribute("search_mode", SearchMode));
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                // The column name attribute is left out when empty, which Read accepts as long as
                // its lookup allows a missing attribute.
                XmlUtil.AddStringAttributeIfNotEmpty(data, "dataset_column_name", ColumnName);
                data.Add(new XAttribute("include_paths", IncludeFilePaths));
            }
            return data;
        }

        /// <summary>
        /// Path and name collection objects are cloned so the copy can be edited independently,
        /// while Action is passed through as the same reference.
        /// </summary>
        public InputFileDefinition Clone()
        {
            return new InputFileDefinition(Action)
            {
                Mode = Mode,
                FileName = FileName.Clone(),
                FolderPath = FolderPath.Clone(),
                FileNames = FileNames.Clone(),
                SearchString = SearchString,
                SearchExtension = SearchExtension,
                SearchMode = SearchMode,
                IncludeFilePaths = IncludeFilePaths,
                ColumnName = ColumnName
            };
        }

        /// <summary>
        /// Action is not part of the comparison, and every field is compared regardless of Mode, so
        /// two definitions in the same mode can differ through fields that mode ignores; FileNames
        /// goes through CollectionUtil.AreSetsEqual instead of an ordered comparison.
        /// </summary>
        public bool Equals(InputFileDefinition other)
        {
            if (other == null)
            {
                return false;
            }

            return (Mode == other.Mode) &&
                FileName.Equals(other.FileName) && FolderPath.Equals(other.FolderPath) &&
                 CollectionUtil.AreSetsEqual(FileNames, other.FileNames) &&
                 SearchString == other.SearchString && SearchExtension == other.SearchExtension &&
                 SearchMode == other.SearchMode && IncludeFilePaths == other.IncludeFilePaths &&
                 ColumnName == other.ColumnName;
        }

        public void GenerateDocumentation(Step step)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                // A path of type File is rendered as "Input file is X."; any other path type is
                // worded as the input being "specified by a" X.
                if (FileName.Type == TypifiedPathType.File)
                {
                    step.AddParagraph(new Text("Input file is "), new FileNameText(FileName.ToString(false)), new Text("."));
                }
                else
                {
                    step.AddParagraph(new Text("Input file is specified by a "), new FileNameText(FileName.ToString(false)), new Text("."));
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                // Builds the intro paragraph, then a one-column table whose first row is the
                // header "Input file", followed by one row per selected name.
                Paragraph para = new Paragraph();
                para.AddText(string.Format("The following {0} input files are specified: ", FileNames.Count));
                if (FolderPath.Type == TypifiedPathType.File)
                {
                    para.AddFileName(FolderPath.ToString(false));
                }
                else
                {
                    para.AddText("in a ");
                    para.AddFileName(FolderPath.ToString(false));
                }
                para.AddText(" containing the following file names: ");
                step.Items.Add(para);

                Table t = new Table(1);
                t.AddRow("Input file");
                for (int i = 0; i < FileNames.Count; i++)
                {
                    t.AddRow(FileNames[i].ToString());
                }
                step.Items.Add(t);

                if (IncludeFilePaths)
                {
                    step.AddParagraph("File paths are included in the input.");
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                Paragraph para = new Paragraph();
                para.AddText("Input files are specified by searching for files ");

                // A File-type folder path is inserted directly; other types are preceded by "in a
                // ".
                if (FolderPath.Type == TypifiedPathType.File)
                {
                    para.AddFileName(FolderPath.ToString(false));
                }
                else
                {
                    para.AddText("in a ");
                    para.AddFileName(FolderPath.ToString(false));
                }

                // An empty extension or ".*" counts as no extension condition, and an empty search
                // string as no name condition; with neither, the paragraph just ends with a
                // period.
                if ((!string.IsNullOrEmpty(SearchExtension) && SearchExtension != ".*") || !string.IsNullOrEmpty(SearchString))
                {
                    para.AddText(" with the following conditions: ");
                    // The intro paragraph is added before the condition paragraphs so the text
                    // reads in order.
                    step.Items.Add(para);

                    if (!string.IsNullOrEmpty(SearchExtension) && SearchExtension != ".*")
                    {
                        step.AddParagraph("The file must have the file extension " + StringUtil.InQuotes(SearchExtension) + ".");
                    }
                    if (!string.IsNullOrEmpty(SearchString))
                    {
                        string s = "The file name must";
                        if (SearchMode == InputFileSearchMode.WildCard)
                        {
                            s += " match the wild card search string " + StringUtil.InQuotes(SearchString);
                        }
                        else if (SearchMode == InputFileSearchMode.PlainText)
                        {
                            s += " contain the text " + StringUtil.InQuotes(SearchString);
                        }
                        else
                        {
                            // Only the regular expression is not wrapped in quotes.
                            s += " match the regular expression " + SearchString + " (.NET regular expressions)";
                        }
                        step.AddParagraph(s);
                    }
                }
                else
                {
                    para.AddText(".");
                    step.Items.Add(para);
                }
                if (IncludeFilePaths)
                {
                    step.AddParagraph("File paths are included in the input.");
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                // The include-paths note is added to the same paragraph here, whereas the multiple
                // modes add it as a separate paragraph.
                var para = new Paragraph(new Text("Input file paths are taken from the dataset column "), new ColumnNameText(ColumnName), new Text("."));
                if (IncludeFilePaths)
                {
                    para.AddText(" File paths are included in the input.");
                }
                step.AddParagraph(para);
            }
        }

        /// <summary>
        /// Gets the folder path in the file in full format.
        /// I.e. The file path (relative or absolute) is converted into an absolute path.
        /// Note that the project needs to be saved in order for this to work etc.
        /// </summary>
        /// <param name="proj">The project (in order to get the project current file path)</param>
        /// <returns>The file path</returns>
        private string GetAbsoluteFolderPathValue(Project proj)
        {
            // Checked first so an empty folder produces a clear message instead of a path
            // resolution error.
            if (string.IsNullOrEmpty(FolderPath.Value))
            {
                throw new System.Exception("No folder is specified.");
            }
            // A relative folder can only be resolved against the project's own file location, so
            // an unsaved project (empty FilePath) with a relative folder fails here; absolute
            // folders still work.
            if (string.IsNullOrEmpty(proj.FilePath) && FolderPath.IsRelativePath(proj))
            {
                throw new System.Exception("Project has not been saved and input file is defined by a relative path which cannot be resolved.");
            }
            return FolderPath.GetAbsolutePathValue(proj);
        }

        /// <summary>
        /// True only when a column name is set and the action's first input has already been
        /// calculated and has at least one row; both GetFiles and GetFirstFile rely on this before
        /// reading row 0 or iterating rows.
        /// </summary>
        private bool FileInfoDefines()
        {
            return Action != null && !string.IsNullOrEmpty(ColumnName) && Action.IsFirstInputCalculated &&
                !Action.FirstInput.Dataset.IsEmpty && Action.FirstInput.Dataset.Length > 0;
        }


        /// <summary>
        /// Gets a list of input file paths given by the input file definition
        /// </summary>
        /// <param name="proj">The project</param>
        /// <returns>The list of file paths. An empty list if none are specified.</returns>
        public List<string> GetFiles(Project proj)
        {
            // Each branch fills this list except MultipleSearch, which returns the search result
            // directly; modes whose branch adds nothing return the empty list.
            var list = new List<string>();
            if (Mode == InputFileDefinitionMode.Single)
            {
                list.Add(MorphUtil.GetTypifiedPathValue(FileName, proj, true));
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                // The folder is resolved once, which throws for an empty or unresolvable folder;
                // with zero selected names the result is an empty list. For example folder "C:\in"
                // and names "a.txt", "b.txt" give "C:\in\a.txt" and "C:\in\b.txt".
                var path = this.GetAbsoluteFolderPathValue(proj);
                foreach (var file in FileNames)
                {
                    list.Add(Path.Combine(path, file));
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                return FindFiles(this.GetAbsoluteFolderPathValue(proj),
                 SearchString, SearchExtension, SearchMode);
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                if (this.FileInfoDefines())
                {
                    // Read from dataset
                    var colName = Action.FirstInput.Dataset.FindFieldIndex(ColumnName);
                    // If the column is not found in the dataset, no paths are added and the empty
                    // list is returned rather than an error.
                    if (colName != Microsoft.FSharp.Core.FSharpOption<int>.None)
                    {
                        for (int i = 0; i < Action.FirstInput.Dataset.Length; i++)
                        {
                            // Each row's cell content is turned into a full path by
                            // ContractsUtil.GetFullPath using the project's file path, so relative
                            // entries in the dataset are resolved against the project.
                            var file = Action.FirstInput.Dataset.RefCell(colName.Value, i).Content;
                            list.Add(ContractsUtil.GetFullPath(file, proj.FilePath));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Mirrors GetFiles but stops at the first path, and returns an empty string instead of an
        /// empty list when nothing is found.
        /// </summary>
        public string GetFirstFile(Project proj)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                return MorphUtil.GetTypifiedPathValue(FileName, proj, true);
            }
            if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                // The folder is resolved before the empty check, so an invalid folder throws even
                // when no names are selected.
                var path = this.GetAbsoluteFolderPathValue(proj);
                if (CollectionUtil.IsListNullOrEmpty(FileNames))
                {
                    return string.Empty;
                }
                return Path.Combine(path, FileNames[0]);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                return FindFirstFile(
                    this.GetAbsoluteFolderPathValue(proj), SearchString, SearchExtension, SearchMode);
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                if (this.FileInfoDefines())
                {
                    // Read from dataset first row
                    var colName = Action.FirstInput.Dataset.FindFieldIndex(ColumnName);
                    if (colName != Microsoft.FSharp.Core.FSharpOption<int>.None)
                    {
                        // Row 0 is safe to read because FileInfoDefines requires the dataset
                        // length to be greater than zero.
                        var file = Action.FirstInput.Dataset.RefCell(colName.Value, 0).Content;
                        return ContractsUtil.GetFullPath(file, proj.FilePath);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets a file (if any), safely, without throwing exceptions.
        /// </summary>
        public string SafeGetFirstFile(Project proj)
        {
            // Any exception from GetFirstFile, such as an unresolvable folder or a directory that
            // cannot be listed, becomes an empty string.
            try
            {
                return GetFirstFile(proj);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses GetFirstFile directly, so the same exceptions can propagate from here; only a
        /// non-empty first path counts as having files.
        /// </summary>
        public bool HasFiles(Project proj)
        {
            return !string.IsNullOrEmpty(GetFirstFile(proj));
        }

        /// <summary>
        /// The fileNameOnly flag affects only Single mode; the multiple modes always show the full
        /// folder text, and any mode not matched earlier falls into the column description.
        /// </summary>
        public string ToString(bool fileNameOnly)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                return FileName.ToString(fileNameOnly);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                return ContractsUtil.QuantityString(FileNames.Count, "file") + " in " + FolderPath.ToString(false);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                return "search in " + FolderPath.ToString(false);
            }
            else
            {
                return "files from " + ContractsUtil.ColumnName(ColumnName);
            }
        }

        /// <summary>
        /// Only a Single-mode definition with no file name is reported empty; every other mode
        /// returns false here regardless of its contents.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Mode == InputFileDefinitionMode.Single &&
                  (FileName == null || string.IsNullOrEmpty(FileName.Value));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmptyMultiple
        {
            get
            {
                // The counterpart of IsEmpty for MultipleSelect, true when FileNames is null or
                // has no entries.
                return Mode == InputFileDefinitionMode.MultipleSelect && CollectionUtil.IsListNullOrEmpty(FileNames);
            }
        }

        /// <summary>
        /// Finds files in the given folder path that match the criteria
        /// </summary>
        public static List<string> FindFiles(string folderPath, string searchString,
          string searchExtension, InputFileSearchMode searchMode)
        {
            var files = new List<string>();

            // Only PlainText mode applies searchExtension; wild card and regular expression modes
            // ignore it.
            if (searchMode == InputFileSearchMode.PlainText)
            {
                var arr = Directory.GetFiles(folderPath);
                // With no search string and the ".*" extension every file matches, so the
                // directory listing is returned without filtering.
                if (string.IsNullOrEmpty(searchString) && searchExtension == ".*")
                {
                    return arr.ToList();
                }
                for (int i = 0; i < arr.Length; i++)
                {
                    if (PlainTextMatches(arr[i], searchString, searchExtension))
                    {
                        files.Add(arr[i]);
                    }
                }
            }
            else
            {
                if (searchMode == InputFileSearchMode.WildCard)
                {
                    // A blank search string lists all files; otherwise the string is passed to
                    // Directory.GetFiles as a wild card pattern such as "*.csv", searching the top
                    // directory only.
                    var arr = string.IsNullOrWhiteSpace(searchString) ? Directory.GetFiles(folderPath) :
                        Directory.GetFiles(folderPath, searchString, SearchOption.TopDirectoryOnly);
                    for (var i = 0; i < arr.Length; i++)
                    {
                        files.Add(arr[i]);
                    }
                }
                else // RegularExpression
                {
                    // We can't pass a regexp or * to get files
                    var arr = Directory.GetFiles(folderPath);
                    // Directory.GetFiles cannot take a regular expression, so all files are listed
                    // and filtered in code; an empty expression keeps them all.
                    if (string.IsNullOrEmpty(searchString))
                    {
                        return arr.ToList();
                    }
                    for (var i = 0; i < arr.Length; i++)
                    {
                        if (RegExpMatches(arr[i], searchString))
                        {
                            files.Add(arr[i]);
                        }
                    }
                }
            }

            return files;
        }


        /// <summary>
        /// Follows the same rules as FindFiles but returns the first match in directory listing
        /// order, or an empty string when nothing matches.
        /// </summary>
        public static string FindFirstFile(string folderPath, string searchString,
          string searchExtension, InputFileSearchMode searchMode)
        {
            if (searchMode == InputFileSearchMode.PlainText)
            {
                var arr = Directory.GetFiles(folderPath);
                if (string.IsNullOrEmpty(searchString) && searchExtension == ".*")
                {
                    if (!CollectionUtil.IsListNullOrEmpty(arr))
                    {
                        return arr[0];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                for (int i = 0; i < arr.Length; i++)
                {
                    if (PlainTextMatches(arr[i], searchString, searchExtension))
                    {
                        return arr[i];
                    }
                }
            }
            else
            {
                if (searchMode == InputFileSearchMode.WildCard)
                {
                    // Same listing as FindFiles in wild card mode; the first entry of the listing
                    // is returned if there is one.
                    var arr = string.IsNullOrWhiteSpace(searchString) ? Directory.GetFiles(folderPath) :
                        Directory.GetFiles(folderPath, searchString, SearchOption.TopDirectoryOnly);
                    if (!CollectionUtil.IsListNullOrEmpty(arr))
                    {
                        return arr[0];
                    }
                }
                else // RegularExpression
                {
                    // We can't pass a regexp or * to get files
                    var arr = Directory.GetFiles(folderPath);
                    if (string.IsNullOrEmpty(searchString))
                    {
                        if (!CollectionUtil.IsListNullOrEmpty(arr))
                        {
                            return arr[0];
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    for (var i = 0; i < arr.Length; i++)
                    {
                        if (RegExpMatches(arr[i], searchString))
                        {
                            return arr[i];
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Applies the extension check first and then the name check, and both must pass. For
        /// example "*.CSV" has its leading "*" removed to give ".CSV", which matches "report_2.csv"
        /// case-insensitively, and a search string "rep" then matches because "report_2" contains
        /// it.
        /// </summary>
        private static bool PlainTextMatches(string fileName, string searchString, string searchExtension)
        {
            // No name text and the ".*" extension means any file passes.
            if (string.IsNullOrWhiteSpace(searchString) && searchExtension == ".*")
            {
                return true;
            }
            if (searchExtension != ".*")
            {
                if (searchExtension.StartsWith("*"))
                {
                    searchExtension = searchExtension.RemoveLeft(1);
                }
                // Path.GetExtension includes the leading dot, so the comparison expects an
                // extension such as ".csv" after the optional "*" is removed.
                var ext = Path.GetExtension(fileName);
                if (!StringUtil.AreStringsEqualCaseInsensitive(searchExtension, ext))
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(searchString))
            {
                // Only the file name without folder or extension is searched, so text that appears
                // only in the folder path or the extension does not match.
                return Path.GetFileNameWithoutExtension(fileName).StringContainsCaseInsensitive(searchString);
            }
            return true;
        }


        /// <summary>
        /// The expression is tested against the whole string passed in, which in FindFiles and
        /// FindFirstFile is the full path from Directory.GetFiles, so a pattern can match folder
        /// parts as well as the file name; a blank expression accepts any file.
        /// </summary>
        private static bool RegExpMatches(string fileName, string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }
            return Regex.IsMatch(fileName, searchString);
        }
    }
}
