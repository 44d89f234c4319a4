/*
 * Describes where an action reads its input files from, in one of several modes chosen by Mode:
 * one typified path, a folder plus a picked list of file names, a folder searched by plain text
 * and extension, wildcard or regular expression, or a column of the owning action's first input
 * dataset that holds file names. Validation, parameter and column collection, XML Read and Save,
 * documentation and path resolution all branch on Mode and use only the fields of the current
 * mode. GetFiles and GetFirstFile turn the definition into absolute paths using the project's file
 * path, parameters and metadata. The folder modes go through GetFolderPath, which can throw;
 * SafeGetFirstFile catches that. The column mode yields paths only after the owning action's first
 * input has been calculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class InputFileDefinition : IXmlPersistable
    {
        /// <summary>
        /// Selects which of the fields below are used; the other fields keep their values but are
        /// ignored, and Save does not write them.
        /// </summary>
        private InputFileDefinitionMode m_mode;
        /// <summary>
        /// Used only in Single mode. The constructors that take a file name replace this instance.
        /// </summary>
        private TypifiedPath m_fileName = new TypifiedPath();
        /// <summary>
        /// Folder used by both MultipleSelect and MultipleSearch. It is built with the same true
        /// flag that the folder constructor passes, while the file name path uses false.
        /// </summary>
        private TypifiedPath m_folderPath = new TypifiedPath(true);
        /// <summary>
        /// Bare names that MultipleSelect joins to the resolved folder path.
        /// </summary>
        private StringCollection m_fileNames = new StringCollection();
        private string m_searchString = String.Empty;
        /// <summary>
        /// Starts as Constants.SearchExtensionAll, the value that makes CheckFilePlainText skip the
        /// extension test.
        /// </summary>
        private string m_searchExtension = Constants.SearchExtensionAll;
        private InputFileSearchMode m_searchMode;
        private bool m_includeFilePaths;
        private string m_columnName = String.Empty;
        /// <summary>
        /// Owning action. It is set only through the constructors, since Action has no setter.
        /// ListOfFiles mode reads its first input dataset.
        /// </summary>
        private ActionBase m_action;

        /// <summary>
        /// Chains to the file name constructor, so FileName becomes an empty non-folder path. Mode
        /// stays at the enum's default value until it is set or Read.
        /// </summary>
        public InputFileDefinition(ActionBase action)
            : this(action, String.Empty)
        {
        }

        /// <summary>
        /// Leaves Mode at its default value. Only the folder constructor below sets a mode
        /// explicitly.
        /// </summary>
        public InputFileDefinition(ActionBase action, string fileName)
        {
            CreateInputFileDefinition(action);
            FileName = new TypifiedPath(fileName, false);
        }

        /// <summary>
        /// Sets Mode to MultipleSelect because a folder plus an explicit name list only makes sense
        /// in that mode.
        /// </summary>
        public InputFileDefinition(ActionBase action, string folderPath, IEnumerable<string> fileNames)
        {
            CreateInputFileDefinition(action);
            FolderPath = new TypifiedPath(folderPath, true);
            FileNames = new StringCollection(fileNames);
            Mode = InputFileDefinitionMode.MultipleSelect;
        }

        public InputFileDefinitionMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public TypifiedPath FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public TypifiedPath FolderPath
        {
            get { return m_folderPath; }
            set { m_folderPath = value; }
        }

        public StringCollection FileNames
        {
            get { return m_fileNames; }
            set { m_fileNames = value; }
        }

        public string SearchString
        {
            get { return m_searchString; }
            set { m_searchString = value; }
        }

        public string SearchExtension
        {
            get { return m_searchExtension; }
            set { m_searchExtension = value; }
        }

        public InputFileSearchMode SearchMode
        {
            get { return m_searchMode; }
            set { m_searchMode = value; }
        }

        public bool IncludeFilePaths
        {
            get { return m_includeFilePaths; }
            set { m_includeFilePaths = value; }
        }

        public string ColumnName
        {
            get { return m_columnName; }
            set { m_columnName = value; }
        }

        public ActionBase Action
        {
            get { return m_action; }
        }

        private void CreateInputFileDefinition(ActionBase action)
        {
            m_action = action;
        }

        /// <summary>
        /// Only ListOfFiles contributes, and it adds ColumnName even when it is empty. Callers get
        /// no entry from the other modes.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                names.Add(ColumnName);
            }
        }

        /// <summary>
        /// Single reports the file path's parameters, and both folder modes report the folder's.
        /// ListOfFiles adds nothing because its names come from data, not from parameters.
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
        /// Appends errors to res instead of returning them, so several definitions can share one
        /// collection. Each mode checks only what it needs: the file path, the folder path, or the
        /// column name, which must be non-empty and a valid column name.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, Project proj, ParameterCollection parameters, MetaDataset metaDataset)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                FileName.ValidateProperties(res, Constants.InputFileOrDirectoryNode, true, proj, parameters, metaDataset);
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                FolderPath.ValidateProperties(res, Constants.InputFolderNode, true, proj, parameters, metaDataset);
                // minden további valójában optional, a mappát specifikálni kell
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, Constants.ColumnNameEncodingNode, false);
                ValidationUtil.ValidateColumnName(res, ColumnName, Constants.ColumnNameEncodingNode);
            }
        }

        /// <summary>
        /// Runs the full validation into a fresh ErrorCollection and reports only whether it
        /// succeeded, without the error details.
        /// </summary>
        public bool ArePropertiesValid(Project proj, ParameterCollection parameters, MetaDataset metaDataset)
        {
            ErrorCollection res = new ErrorCollection();
            ValidateProperties(res, proj, parameters, metaDataset);
            return res.IsSuccess;
        }

        /// <summary>
        /// Reads the mode first, because it decides which child elements and attributes are
        /// present. A missing mode attribute is treated as Single. Fields of the other modes keep
        /// whatever values they had before the call.
        /// </summary>
        public void Read(XElement data)
        {
            Mode = XmlUtil.GetXAttributeEnumValue<InputFileDefinitionMode>(data, Constants.ModeAttribute, InputFileDefinitionMode.Single);
            if (Mode == InputFileDefinitionMode.Single)
            {
                FileName.Read(data.Element(Constants.FileNameNode));
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                FolderPath.Read(data.Element(Constants.InputFolderNode));
                // IncludeFilePaths is read for both folder modes and for ListOfFiles, matching the
                // places Save writes it.
                IncludeFilePaths = XmlUtil.GetXAttributeBoolValue(data, Constants.IncludeFilePathsAttribute);
                if (Mode == InputFileDefinitionMode.MultipleSelect)
                {
                    FileNames.Read(data.Element(Constants.FileNamesNode));
                }
                else
                {
                    SearchString = XmlUtil.GetXAttributeValue(data, Constants.SearchStringAttribute);
                    SearchExtension = XmlUtil.GetXAttributeValue(data, Constants.SearchExtensionAttribute);
                    // A missing search mode attribute falls back to PlainText.
                    SearchMode = XmlUtil.GetXAttributeEnumValue<InputFileSearchMode>(data, Constants.SearchModeAttribute, InputFileSearchMode.PlainText);
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                ColumnName = XmlUtil.GetXAttributeValue(data, Constants.ColumnNameAttribute);
                IncludeFilePaths = XmlUtil.GetXAttributeBoolValue(data, Constants.IncludeFilePathsAttribute);
            }
        }

        /// <summary>
        /// Mirrors Read: the mode attribute is always written, followed only by the current mode's
        /// data, so a Save/Read round trip keeps just those fields.
        /// </summary>
        public XElement Save(string name)
        {
            XElement res = new XElement(name, XmlUtil.CreateAttribute(Constants.ModeAttribute, Mode));
            if (Mode == InputFileDefinitionMode.Single)
            {
                res.Add(FileName.Save(Constants.FileNameNode));
            }
            else if (Mode.IsOneOf(InputFileDefinitionMode.MultipleSelect, InputFileDefinitionMode.MultipleSearch))
            {
                res.Add(FolderPath.Save(Constants.InputFolderNode), XmlUtil.CreateAttribute(Constants.IncludeFilePathsAttribute, IncludeFilePaths));
                if (Mode == InputFileDefinitionMode.MultipleSelect)
                {
                    res.Add(FileNames.Save(Constants.FileNamesNode));
                }
                else
                {
                    res.Add(XmlUtil.CreateAttribute(Constants.SearchStringAttribute, SearchString),
                        XmlUtil.CreateAttribute(Constants.SearchExtensionAttribute, SearchExtension),
                        XmlUtil.CreateAttribute(Constants.SearchModeAttribute, SearchMode));
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                // The column attribute is omitted when ColumnName is empty. Read then gets
                // whatever XmlUtil.GetXAttributeValue returns for a missing attribute.
                res.AddStringAttributeIfNotEmpty(Constants.ColumnNameAttribute, ColumnName);
                res.Add(XmlUtil.CreateAttribute(Constants.IncludeFilePathsAttribute, IncludeFilePaths));
            }
            return res;
        }

        /// <summary>
        /// Passing an action lets the copy belong to a different owner; with null it keeps the same
        /// owner. The paths and name list are cloned through their own Clone methods, not shared,
        /// so editing the copy's paths does not touch this instance through those references.
        /// </summary>
        public InputFileDefinition Clone(ActionBase action = null)
        {
            return new InputFileDefinition(action ?? this.Action)
            {
                Mode = this.Mode,
                FileName = this.FileName.Clone(),
                FolderPath = this.FolderPath.Clone(),
                FileNames = this.FileNames.Clone(),
                SearchString = this.SearchString,
                SearchExtension = this.SearchExtension,
                SearchMode = this.SearchMode,
                IncludeFilePaths = this.IncludeFilePaths,
                ColumnName = this.ColumnName
            };
        }

        /// <summary>
        /// Compares every persisted field but not Action, so definitions owned by different actions
        /// can be equal. FileNames is compared with CollectionUtil.AreSetsEqual. This is an
        /// overload, not an override, so object.Equals and GetHashCode keep their default
        /// behaviour.
        /// </summary>
        public bool Equals(InputFileDefinition other)
        {
            if (other == null) return false;
            return Mode == other.Mode &&
                FileName.Equals(other.FileName) &&
                FolderPath.Equals(other.FolderPath) &&
                CollectionUtil.AreSetsEqual(FileNames, other.FileNames) &&
                SearchString == other.SearchString &&
                SearchExtension == other.SearchExtension &&
                SearchMode == other.SearchMode &&
                IncludeFilePaths == other.IncludeFilePaths &&
                ColumnName == other.ColumnName;
        }

        /// <summary>
        /// The single space default marks "no file type". Any other value is padded to have a space
        /// on each side so it sits between words in the sentences below. For example "CSV" becomes
        /// " CSV ".
        /// </summary>
        public void GenerateDocumentation(Step step, string fileType = " ")
        {
            // Nota bene: inputot azért nem adjuk hozzá kimenetként a dokumentációhoz, 
            // mert itt mindig a teljes inputra hivatkozunk, ez nem projekció
            if (fileType != " ")
            {
                fileType = fileType.PrependIfNotStartsWith(" ");
                fileType = fileType.AppendIfNotEndsWith(" ");
            }
            // Single mode picks its wording from the path's type. A literal path becomes a
            // FileNameText item, a FirstValue path shows its value formatted as a column name, and
            // any other type shows the path as plain text.
            if (Mode == InputFileDefinitionMode.Single)
            {
                if (FileName.Type == TypifiedPathType.Path)
                {
                    step.AddParagraph(new ParagraphItemBase[] { new Text("Beolvasás a "+ fileType + " fájlból: "), new FileNameText(FileName.ToString(false, Constants.Separator)), new Text(". ") });
                }
                else if (FileName.Type == TypifiedPathType.FirstValue)
                {
                    step.AddParagraph("Beolvasás a "+ fileType + " fájlból: " + FileName.Value.ColumnName() + ". ");
                }
                else
                {
                    step.AddParagraph("Beolvasás a "+ fileType + " fájlból: " + FileName.ToString(false, Constants.Separator) + ". ");
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                // The paragraph opens with the number of selected files. The folder is then
                // appended either through the path's own documentation, or, for a parameter, as
                // the path text in a FileName item.
                Paragraph p = new Paragraph($"{FileNames.Count}" + fileType + " fájl beolvasása az alábbi mappából: ");                
                if (FolderPath.Type != TypifiedPathType.Parameter)
                {
                    FolderPath.AddToDocumentation(p);
                }
                else
                {
                    p.AddText("a ");
                    p.AddFileName(FolderPath.ToString(false, Constants.Separator));
                }
                p.AddText(" mappából: ");
                step.Items.Add(p);
                // One-column table: the first row is a header and each selected name follows in
                // list order.
                Documentation.Table filesTable = new Documentation.Table(1);
                filesTable.AddRow("Név");
                for (int i = 0; i <= FileNames.Count - 1; i++)
                {
                    filesTable.AddRow(FileNames[i].ToString());
                }
                step.Items.Add(filesTable);
                if (IncludeFilePaths)
                {
                    step.AddParagraph("Ez után a fájlok elérési útja külön oszlopba kerül.");
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                // The folder is appended the same way as in MultipleSelect. Whether conditions
                // follow depends on whether an extension filter or a search string is set.
                Paragraph p = new Paragraph("A(z) " + fileType + " fájlok keresése az alábbi mappában: ");
                if (FolderPath.Type != TypifiedPathType.Parameter)
                {
                    FolderPath.AddToDocumentation(p);
                }
                else
                {
                    p.AddText("a ");                    
                    p.AddFileName(FolderPath.ToString(false, Constants.Separator));
                }
                // The extension counts as a filter only when it is non-empty and differs from
                // SearchExtensionAll, the same rule used for the sentence just below.
                if ((!string.IsNullOrEmpty(SearchExtension) && SearchExtension != Constants.SearchExtensionAll) 
                    || !string.IsNullOrEmpty(SearchString))
                {
                    p.AddText(" akik az alábbi feltételeknek felelnek meg: ");
                    // The folder paragraph is added before the condition paragraphs so that they
                    // appear in reading order after it.
                    step.Items.Add(p);
                    if (!string.IsNullOrEmpty(SearchExtension) && SearchExtension != Constants.SearchExtensionAll)
                    {
                        step.AddParagraph("A fájlok kiterjesztése legyen " + SearchExtension.InQuotes() + ". ");
                    }
                    if (!string.IsNullOrEmpty(SearchString))
                    {
                        string res = "A fájlok neve ";
                        if (SearchMode == InputFileSearchMode.PlainText)
                        {
                            res += "tartalmazza a kifejezést " + SearchString.InQuotes();
                        }
                        else if (SearchMode == InputFileSearchMode.WildCard)
                        {
                            res += "illeszkedik az alábbi minta-karaktersorozatra: " + SearchString.InQuotes();
                        }
                        else // RegularExpression
                        {
                            res += "illeszkedik az alábbi mintára: " + SearchString + " (reguláris kifejezés). ";
                        }
                        step.AddParagraph(res);
                    }
                }
                else
                {
                    p.AddText(". ");
                    step.Items.Add(p);
                }
                if (IncludeFilePaths)
                {
                    step.AddParagraph("A keresett fájlok elérési útjai külön oszlopba kerülnek.");
                }
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                // Column mode produces a single paragraph. The optional sentence about file paths
                // goes into the same paragraph, not into a new one.
                Paragraph p = new Paragraph("Beolvasás a " + fileType + " fájlok nevét tartalmazó oszlopból: " + ColumnName.ColumnName() + ". ");
                if (IncludeFilePaths)
                {
                    p.AddText("Ezen fájlok elérési útja is megjelenik az output táblázatban.");
                }
                step.AddParagraph(p);
            }
        }

        /// <summary>
        /// Shared by the folder modes of GetFiles and GetFirstFile. It throws when no folder is
        /// given, or when the folder is relative and the project has no file path to resolve it
        /// against; otherwise it returns the absolute folder path. These exceptions reach callers
        /// of GetFiles, GetFirstFile and HasFiles.
        /// </summary>
        private string GetFolderPath(Project proj, ParameterCollection parameters, MetaDataset metaDataset)
        {
            if (string.IsNullOrEmpty(FolderPath.Value))
            {
                throw new Exception("Nincs megadva a könyvtár, melyben keresni kell.");
            }
            if (string.IsNullOrEmpty(proj.FilePath) && FolderPath.IsRelativePath(parameters, metaDataset))
            {
                throw new Exception("Az aktuális fájlnak nincs útvonala a szerkesztett projekt mappáján kívül.");
            }
            return FolderPath.GetAbsolutePathValue(proj, parameters, metaDataset);
        }

        /// <summary>
        /// True only when there is an owning action, a column name, a calculated first input, and a
        /// dataset that is not empty and has at least one row. This is what lets GetFirstFile read
        /// row 0 without a bounds check.
        /// </summary>
        private bool IsFirstInputValid()
        {
            return Action != null && !string.IsNullOrEmpty(ColumnName) && Action.IsFirstInputCalculated 
                && !Action.FirstInput.Dataset.IsEmpty && Action.FirstInput.Dataset.Length > 0;
        }

        /// <summary>
        /// Visszatér az összes kiválasztott fájl abszolút elérési útjának listájával.
        /// </summary>
        public List<string> GetFiles(Project proj, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            // Each mode fills this list, except MultipleSearch, which returns the search result
            // directly.
            List<string> files = new List<string>();
            if (Mode == InputFileDefinitionMode.Single)
            {
                // A single file gives exactly one entry, resolved by
                // MorphUtil.GetTypifiedPathValue.
                files.Add(MorphUtil.GetTypifiedPathValue(FileName, proj, parameters, true, metaDataset));
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                string folderPath = GetFolderPath(proj, parameters, metaDataset);
                foreach (string fileName in FileNames)
                {
                    // Path.Combine keeps list order. If a stored name is itself rooted,
                    // Path.Combine returns that name unchanged and the folder is ignored.
                    files.Add(System.IO.Path.Combine(folderPath, fileName));
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                return FindFiles(GetFolderPath(proj, parameters, metaDataset), SearchString, SearchExtension, SearchMode);
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                // With an unusable first input, or a column not found in it, the list stays empty
                // instead of failing.
                if (IsFirstInputValid())
                {
                    var formulaNameColumnIndex = Action.FirstInput.Dataset.FindFieldIndex(ColumnName);
                    if (formulaNameColumnIndex != null)
                    {
                        // One path per dataset row, in row order, each resolved against the
                        // project's file path by ContractsUtil.GetFullPath. Duplicate names in the
                        // column give duplicate paths.
                        for (int i = 0; i <= Action.FirstInput.Dataset.Length - 1; i++)
                        {
                            string fileName = Action.FirstInput.Dataset.RefCell(formulaNameColumnIndex.Value, i).Content;
                            files.Add(ContractsUtil.GetFullPath(fileName, proj.FilePath));
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Visszatér az első kiválasztott fájl abszolút elérési útjával.
        /// </summary>
        public string GetFirstFile(Project proj, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            // Same resolution as GetFiles, but each mode stops at its first result. An empty
            // string means nothing was found.
            if (Mode == InputFileDefinitionMode.Single)
            {
                return MorphUtil.GetTypifiedPathValue(FileName, proj, parameters, true, metaDataset);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                string folderPath = GetFolderPath(proj, parameters, metaDataset);
                // An empty name list still resolves the folder first, so a missing folder throws
                // even when there are no names.
                if (!CollectionUtil.IsListNullOrEmpty(FileNames))
                {
                    return System.IO.Path.Combine(folderPath, FileNames[0]);
                }
                else
                {
                    return String.Empty;
                }
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                // FindFirstFile still enumerates the whole folder before taking the first match.
                return FindFirstFile(GetFolderPath(proj, parameters, metaDataset), SearchString, SearchExtension, SearchMode);
            }
            else if (Mode == InputFileDefinitionMode.ListOfFiles)
            {
                if (IsFirstInputValid())
                {
                    var formulaNameColumnIndex = Action.FirstInput.Dataset.FindFieldIndex(ColumnName);
                    if (formulaNameColumnIndex != null)
                    {
                        // Row 0 exists because IsFirstInputValid requires a dataset length above
                        // zero.
                        return ContractsUtil.GetFullPath(Action.FirstInput.Dataset.RefCell(formulaNameColumnIndex.Value, 0).Content, proj.FilePath);
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Any exception, whether from folder resolution, directory access or an invalid regular
        /// expression, becomes an empty string, so callers cannot tell a failure from "no file".
        /// </summary>
        public string SafeGetFirstFile(Project proj, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return GetFirstFile(proj, parameters, metaDataset);
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Resolves only the first file, not the full list. Unlike SafeGetFirstFile it lets
        /// exceptions from GetFirstFile propagate.
        /// </summary>
        public bool HasFiles(Project proj, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            return !string.IsNullOrEmpty(GetFirstFile(proj, parameters, metaDataset));
        }

        /// <summary>
        /// Builds a short summary line. The final branch is reached by any mode other than the
        /// three tested first, and treats it as ListOfFiles. fileNameOnly affects only Single mode.
        /// </summary>
        public string ToString(bool fileNameOnly)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                return FileName.ToString(fileNameOnly, Constants.Separator);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSelect)
            {
                return ContractsUtil.QuantityString(FileNames.Count, Constants.FileQuantityUnit) + " az alábbi mappából: " + FolderPath.ToString(false, Constants.Separator);
            }
            else if (Mode == InputFileDefinitionMode.MultipleSearch)
            {
                return "Az alábbi mappában keresett fájlok: " + FolderPath.ToString(false, Constants.Separator);
            }
            else
            {//ListOfFiles
                return "Beolvasás a(z) " + ContractsUtil.ColumnName(ColumnName);
            }
        }

        /// <summary>
        /// Each of these three flags can be true only in its own mode and is false in all other
        /// modes. MultipleSearch has no such flag here.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Mode == InputFileDefinitionMode.Single && (FileName == null || String.IsNullOrEmpty(FileName.Value));
            }
        }

        public bool IsEmptyMultiple
        {
            get
            {
                // True when the list is empty. The folder itself is not checked.
                return Mode == InputFileDefinitionMode.MultipleSelect && CollectionUtil.IsListNullOrEmpty(FileNames);
            }
        }

        public bool IsEmptyListOfFiles
        {
            get
            {
                // Reflects the current state of the owning action's first input, so the result can
                // change once that input is calculated.
                return Mode == InputFileDefinitionMode.ListOfFiles && !IsFirstInputValid();
            }
        }

        /// <summary>
        /// Single mode delegates to the file path. Every other mode builds the description from the
        /// summary given by ToString(false).
        /// </summary>
        public Morph.CSContracts.Documentation.InputOutputDescription ToInputOutputDescription(string description)
        {
            if (Mode == InputFileDefinitionMode.Single)
            {
                return FileName.ToInputOutputDescription(description);
            } 
            else
            {
                return new InputOutputDescription(description, ToString(false), true);
            }
        }

        /// <summary>
        /// Searches only the files that EnumerateFilesSafe returns for folderPath, and gives their
        /// full paths. searchExtension is used only in PlainText mode; the wildcard and regular
        /// expression branches ignore it.
        /// </summary>
        public static List<string> FindFiles(string folderPath, string searchString, string searchExtension, InputFileSearchMode searchMode)
        {
            List<string> files = new List<string>();
            if (searchMode == InputFileSearchMode.PlainText)
            {                
                string[] temp = new DirectoryInfo(folderPath).EnumerateFilesSafe(Constants.Star).Select(f => f.FullName).ToArray();
                // Fast path: with no search text and no extension filter, every enumerated file is
                // returned unfiltered.
                if (String.IsNullOrEmpty(searchString) && searchExtension == Constants.SearchExtensionAll)
                {
                    return temp.ToList();
                }
                else
                {
                    for (int i = 0; i <= temp.Length - 1; i++)
                    {
                        if (CheckFilePlainText(temp[i], searchString, searchExtension))
                        {
                            files.Add(temp[i]);
                        }
                    }
                }
            }
            else if (searchMode == InputFileSearchMode.WildCard)
            {
                // In wildcard mode the search string itself is the enumeration pattern, so
                // filtering happens during enumeration. A blank string falls back to
                // Constants.Star.
                string[] temp = new DirectoryInfo(folderPath).EnumerateFilesSafe(string.IsNullOrWhiteSpace(searchString) ? Constants.Star : searchString).Select(f => f.FullName).ToArray();
                for (int i = 0; i <= temp.Length - 1; i++)
                {
                    files.Add(temp[i]);
                }
            }
            else //Morph.CSContracts.Actions.InputFileSearchMode.RegularExpression
            {
                // Regular expressions are tested against each file's full path, not just its name,
                // so anchors such as ^ apply to the start of the folder part.
                string[] temp = new DirectoryInfo(folderPath).EnumerateFilesSafe(Constants.Star).Select(f => f.FullName).ToArray();
                if (String.IsNullOrEmpty(searchString))
                {
                    return temp.ToList();
                }
                for (int j = 0; j <= temp.Length - 1; j++)
                {
                    if (CheckRegex(temp[j], searchString))
                    {
                        files.Add(temp[j]);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Uses the same rules as FindFiles but returns the first match in enumeration order, or an
        /// empty string when nothing matches.
        /// </summary>
        public static string FindFirstFile(string folderPath, string searchString, string searchExtension, InputFileSearchMode searchMode)
        {
            if (searchMode == InputFileSearchMode.PlainText)
            {
                string[] files = new DirectoryInfo(folderPath).EnumerateFilesSafe(Constants.Star).Select(f => f.FullName).ToArray();
                if (string.IsNullOrEmpty(searchString) && searchExtension == Constants.SearchExtensionAll)
                {
                    return files.IsListNullOrEmpty()?string.Empty:files[0];
                }
                for (int i = 0; i <= files.Length - 1; i++)
                {
                    if (CheckFilePlainText(files[i], searchString, searchExtension))
                    {
                        return files[i];
                    }
                }
            }
            else if (searchMode == InputFileSearchMode.WildCard)
            {
                string[] files = new DirectoryInfo(folderPath).EnumerateFilesSafe(string.IsNullOrWhiteSpace(searchString) ? Constants.Star : searchString).Select(f => f.FullName).ToArray();
                if (!files.IsListNullOrEmpty())
                {
                    return files[0];
                }
            }
            else //Morph.CSContracts.Actions.InputFileSearchMode.RegularExpression
            {
                string[] files = new DirectoryInfo(folderPath).EnumerateFilesSafe(Constants.Star).Select(f => f.FullName).ToArray();
                if (string.IsNullOrEmpty(searchString))
                {
                    return files.IsListNullOrEmpty() ? string.Empty : files[0];
                }
                for (int i = 0; i <= files.Length - 1; i++)
                {
                    if (CheckRegex(files[i], searchString))
                    {
                        return files[i];
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Filters by extension first, then by name. Path.GetExtension keeps the leading dot, so a
        /// file "Report.CSV" yields ".CSV", and a filter is compared with that case-insensitively
        /// after one leading character is removed when it starts with Constants.Star. The search
        /// text is then looked for case-insensitively in the name without extension: "port" matches
        /// "Report".
        /// </summary>
        private static bool CheckFilePlainText(string fileName, string searchString, string searchExtension) {
            if (string.IsNullOrWhiteSpace(searchString) && searchExtension == Constants.SearchExtensionAll)
            {
                return true;
            }
            if (searchExtension != Constants.SearchExtensionAll)
            {
                if (searchExtension.StartsWith(Constants.Star))
                {
                    searchExtension = searchExtension.RemoveLeft(1);
                }                
                string actualExtension = Path.GetExtension(fileName);
                if (!(searchExtension).AreStringsEqualCaseInsensitive(actualExtension))
                {
                    return false;
                }
            }
            // A whitespace-only search string reaches this line when an extension filter is set,
            // and then it must literally appear in the name.
            return (string.IsNullOrEmpty(searchString)) || (Path.GetFileNameWithoutExtension(fileName)).StringContainsCaseInsensitive(searchString);
        }

        /// <summary>
        /// A blank pattern accepts every file. An invalid pattern makes Regex.IsMatch throw an
        /// ArgumentException, which reaches the caller of FindFiles or FindFirstFile.
        /// </summary>
        private static bool CheckRegex(string fileName, string searchString) {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }
            return System.Text.RegularExpressions.Regex.IsMatch(fileName, (searchString));
        }
    }
}
