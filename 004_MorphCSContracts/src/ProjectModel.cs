using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Reporting;

namespace Morph.CSContracts
{
    /// <summary>
    /// A project: its modules (one of them the start module, which a run starts from) and the data connectors its
    /// actions share. A project file is XML: a root element Project with the attributes Id, StartModule, Note, ComplexityLevel and
    /// the documentation settings, holding DataConnectors (one element per connector, named after its class),
    /// Modules (one Module element per module) and the worksheet tabs: the attribute SelectedTab, the element Tabs
    /// and the element PageSetup (how the tabs' report pages are laid out). A file without them reads with no tabs
    /// and the default page setup.
    /// </summary>
    public partial class Project : System.ComponentModel.INotifyPropertyChanged
    {
        public const string STR_FileExtension = ".morph";
        public const string RootElementName = "Project";
        public const int DefaultDocumentationAppendixThreshold = 10;
        public const int DefaultDocumentationQueryAppendixLineCount = 10;

        private Module startModule;

        /// <summary>
        /// A new project with one module (the start module) holding one group.
        /// </summary>
        public Project()
        {
            Id = Guid.NewGuid();
            Modules = new ModuleCollection(this);
            DataConnectors = new DataConnectorCollection(this);

            Module module = new Module("Module 1");
            module.Groups.Add(new Group(module.GetNewGroupName()));
            Modules.Add(module);
            StartModule = module;
            SelectedModule = module;
            Tabs = new TabCollection(module);
        }

        public Guid Id { get; set; }

        /// <summary>
        /// The path of the project file; empty for a project not read from or saved to a file.
        /// </summary>
        public string FilePath { get; set; } = string.Empty;

        public string ProjectPath => FilePath;

        // The file's name without its extension: the documentation generator writes "Sales-Documentation.html"
        // beside "Sales.morph".
        public string FileName => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileNameWithoutExtension(FilePath);

        public string FileNameWithExtension => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileName(FilePath);

        // The folder of the project file, which the desktop's item details show.
        public string FolderPath => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetDirectoryName(FilePath) ?? string.Empty;

        public string Name => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileNameWithoutExtension(FilePath);

        public string Directory => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetDirectoryName(FilePath);

        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Who last edited the project and when; null, as a project file as this class reads it holds no editor record.
        /// </summary>
        public EditorInfo Editor { get; set; }

        /// <summary>
        /// Set when the project was read for viewing only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Set when the project file could not be found.
        /// </summary>
        public bool IsMissing { get; set; }

        /// <summary>
        /// Set by every edit, cleared by reading and saving; a change of it raises PropertyChanged (the workflow
        /// editor updates its save commands).
        /// </summary>
        public bool IsChanged
        {
            get => isChanged;
            set
            {
                if (value)
                    ChangedDateTime = DateTime.Now;
                if (isChanged == value)
                    return;
                isChanged = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsChanged)));
            }
        }

        private bool isChanged;

        /// <summary>
        /// When the project was last edited (each edit sets IsChanged); null before the first edit. The auto-save
        /// writes no copy of a project not edited since its last copy.
        /// </summary>
        public DateTime? ChangedDateTime { get; private set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The path of the project on the server (a space or the catalog) it was opened from; empty for a local
        /// project.
        /// </summary>
        public string ServerFilePath { get; set; } = string.Empty;

        /// <summary>
        /// The path of the shadow copy last written of the project (the desktop's auto-save deletes it after a real
        /// save); empty before the first copy.
        /// </summary>
        public string LastShadowCopyPath { get; set; } = string.Empty;

        /// <summary>
        /// The format version of the project file as read (its Version attribute; empty for a project not read from
        /// a file or a file that does not tell); saving writes the version this program writes
        /// (ContractsUtil.GetProjectVersion).
        /// </summary>
        public string OriginalVersion { get; private set; } = string.Empty;

        public ModuleCollection Modules { get; set; }

        public DataConnectorCollection DataConnectors { get; set; }

        public Database.DataTypesMap DataTypesMap { get; set; }

        /// <summary>
        /// The module a run of the project starts from; it must be one of the project's modules.
        /// </summary>
        public Module StartModule
        {
            get { return startModule; }
            set
            {
                if (value != null && !Modules.Contains(value))
                {
                    throw new ArgumentException("The start module must be one of the project's modules.", nameof(value));
                }
                startModule = value;
            }
        }

        /// <summary>
        /// The module shown in the editor.
        /// </summary>
        public Module SelectedModule { get; set; }

        /// <summary>
        /// The parameters of the start module, which a run of the project is given.
        /// </summary>
        public ParameterCollection Parameters => StartModule?.Parameters;

        public IEnumerable<Table> Tables => Modules.SelectMany(m => m.Tables);

        public bool HasTables => Tables.Any();

        /// <summary>
        /// A module name not used in the project: "Module 1", "Module 2", ... (the first module of a new project is
        /// "Module 1").
        /// </summary>
        public string GetNewModuleName()
        {
            int number = 1;
            while (Modules.KeyExists("Module " + number))
            {
                number++;
            }
            return "Module " + number;
        }

        public List<ActionBase> AllActions => Modules.SelectMany(m => m.Actions).ToList();

        /// <summary>
        /// The worksheet tabs. A tab reaches its project through its module, so the tabs are given the start
        /// module when they are added or read.
        /// </summary>
        public TabCollection Tabs { get; private set; }

        /// <summary>
        /// The tab shown in the editor; null when there is none.
        /// </summary>
        public Tab SelectedTab { get; set; }

        /// <summary>
        /// How the report pages of the tabs are laid out.
        /// </summary>
        public PageSetup PageSetup { get; set; } = new PageSetup();

        public int DocumentationAppendixThreshold { get; set; } = DefaultDocumentationAppendixThreshold;

        public int DocumentationQueryAppendixLineCount { get; set; } = DefaultDocumentationQueryAppendixLineCount;

        public string DocumentationHeadInsertText { get; set; } = string.Empty;

        public string DocumentationBodyInsertText { get; set; } = string.Empty;

        /// <summary>
        /// The order of the tables in the project's documentation, as the documentation dialog sets it.
        /// </summary>
        public DocumentationTableOrder DocumentationTableOrder { get; set; }

        public bool UseCustomFileNameForPdfExport { get; set; }

        public bool UseExpressionForPdfExportFileName { get; set; }

        public string PdfExportFileName { get; set; } = string.Empty;

        /// <summary>
        /// The version of the application that saved the project file, as read from it (empty for a project not read
        /// from a file, or read from a file that does not tell); saving records the running application's version,
        /// as an analysis view does.
        /// </summary>
        public string AppVersion { get; private set; } = string.Empty;

        #region Reading and saving

        /// <summary>
        /// Reads the project file at filePath; readOnly marks the project as opened for viewing only. Returns the
        /// messages of the reading that its callers print or log (the old data source definitions a file still
        /// uses); this reader gives none, so the list is empty.
        /// </summary>
        public List<string> ReadFile(string filePath, bool readOnly = false)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                ReadStream(stream, filePath, readOnly);
            }
            return new List<string>();
        }

        /// <summary>
        /// Reads a project from a stream holding a project file; filePath (may be null) is the path relative paths
        /// of the project are taken against.
        /// </summary>
        public void ReadStream(Stream stream, string filePath, bool readOnly = false)
        {
            XDocument document = XDocument.Load(stream);
            Read(document.Root);
            FilePath = filePath ?? string.Empty;
            IsReadOnly = readOnly;
            IsMissing = false;
            IsChanged = false;
        }

        public void Read(XElement data)
        {
            if (data == null || data.Name.LocalName != RootElementName)
            {
                throw new FormatException("The file is not a project file.");
            }

            Id = Guid.TryParse((string)data.Attribute("Id"), out Guid id) ? id : Guid.NewGuid();
            Note = (string)data.Attribute("Note") ?? string.Empty;
            DocumentationAppendixThreshold = (int?)data.Attribute("DocumentationAppendixThreshold") ?? DefaultDocumentationAppendixThreshold;
            DocumentationQueryAppendixLineCount = (int?)data.Attribute("DocumentationQueryAppendixLineCount") ?? DefaultDocumentationQueryAppendixLineCount;
            DocumentationHeadInsertText = (string)data.Element("DocumentationHeadInsertText") ?? string.Empty;
            DocumentationBodyInsertText = (string)data.Element("DocumentationBodyInsertText") ?? string.Empty;
            DocumentationTableOrder = Enum.TryParse((string)data.Attribute("DocumentationTableOrder"), out DocumentationTableOrder tableOrder) ? tableOrder : default;
            ComplexityLevel = Enum.TryParse((string)data.Attribute("ComplexityLevel"), out ComplexityLevel complexity) ? complexity : default;
            UseCustomFileNameForPdfExport = (bool?)data.Attribute("UseCustomFileNameForPdfExport") ?? false;
            UseExpressionForPdfExportFileName = (bool?)data.Attribute("UseExpressionForPdfExportFileName") ?? false;
            PdfExportFileName = (string)data.Attribute("PdfExportFileName") ?? string.Empty;
            AppVersion = (string)data.Attribute("AppVersion") ?? string.Empty;
            OriginalVersion = (string)data.Attribute("Version") ?? string.Empty;
            FileOrigin = new FileOrigins.FileOrigin.None().Read(data);

            DataConnectors = new DataConnectorCollection(this);
            XElement connectors = data.Element("DataConnectors");
            if (connectors != null)
            {
                DataConnectors.Read(connectors);
            }

            startModule = null;
            Modules.Read(data.Element("Modules") ?? new XElement("Modules"));
            if (Modules.Count == 0)
            {
                throw new FormatException("The project file has no module.");
            }

            string startModuleName = (string)data.Attribute("StartModule");
            StartModule = Modules.FindByKey(startModuleName) ?? Modules[0];
            SelectedModule = StartModule;

            Tabs = new TabCollection(StartModule);
            Tabs.Read(data.Element("Tabs"));
            Tabs.ReadReferences();
            string selectedTabName = (string)data.Attribute("SelectedTab");
            SelectedTab = string.IsNullOrEmpty(selectedTabName) ? null : Tabs.FindByKey(selectedTabName);
            PageSetup = new PageSetup();
            XElement pageSetup = data.Element("PageSetup");
            if (pageSetup != null)
            {
                PageSetup.Read(pageSetup);
            }
        }

        /// <summary>
        /// Writes the project file to filePath, which becomes the project's path.
        /// </summary>
        public void SaveFile(string filePath)
        {
            using (FileStream stream = File.Create(filePath))
            {
                SaveStream(stream, true);
            }
            FilePath = filePath;
        }

        /// <summary>
        /// Writes the project file to the stream, which stays open: every caller owns its stream and rewinds it to
        /// read the file back (the server's virtual project save passes true, the desktop's uploads to a space pass
        /// false; what the flag chose stands nowhere in the tree, so it closes nothing).
        /// </summary>
        public void SaveStream(Stream stream, bool leaveOpen = false)
        {
            XDocument document = new XDocument(Save(RootElementName));
            document.Save(stream);
            stream.Flush();
            IsChanged = false;
        }

        public XElement Save(string name)
        {
            var element = new XElement(name,
                new XAttribute("Id", Id),
                new XAttribute("StartModule", StartModule?.Name ?? string.Empty),
                new XAttribute("Note", Note),
                new XAttribute("DocumentationAppendixThreshold", DocumentationAppendixThreshold),
                new XAttribute("DocumentationQueryAppendixLineCount", DocumentationQueryAppendixLineCount),
                new XAttribute("DocumentationTableOrder", DocumentationTableOrder),
                new XAttribute("ComplexityLevel", ComplexityLevel),
                new XAttribute("UseCustomFileNameForPdfExport", UseCustomFileNameForPdfExport),
                new XAttribute("UseExpressionForPdfExportFileName", UseExpressionForPdfExportFileName),
                new XAttribute("PdfExportFileName", PdfExportFileName),
                new XAttribute("AppVersion", AppUtil.GetApplicationVersionString()),
                new XAttribute("Version", Util.ContractsUtil.GetProjectVersion()),
                new XAttribute("SelectedTab", SelectedTab?.Name ?? string.Empty),
                new XElement("DocumentationHeadInsertText", DocumentationHeadInsertText),
                new XElement("DocumentationBodyInsertText", DocumentationBodyInsertText),
                DataConnectors.Save("DataConnectors"),
                Modules.Save("Modules"),
                Tabs.Save("Tabs"),
                PageSetup.Save("PageSetup"));
            FileOrigin.Save(element);
            return element;
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
