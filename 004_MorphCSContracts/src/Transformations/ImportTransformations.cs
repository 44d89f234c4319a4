namespace Morph.CSContracts.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Defines import from a file.
    /// </summary>
    [MiniHelp("Import a SAS file (.sas7bdat).")]
    [DisplayName("Import SAS file"), HelpTopic("importsas"), ActionCategory("Import", "File")]
    public class ImportSasTransformation : ActionBase, IActionWithInputFile
    {
        private InputFileDefinition inputFileDefinition;
        private bool useLabels = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSasTransformation"/> class.
        /// </summary>
        public ImportSasTransformation()
            : base(1, 1)
        {
            // Every constructor creates an InputFileDefinition bound to this step, so the members
            // below never see it as null unless the setter replaces it.
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSasTransformation"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file to be loaded from.</param>
        public ImportSasTransformation(string fileName)
            : base(1, 1)
        {
            // This constructor starts in single-file mode with the given file.
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSasTransformation"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path to be loaded from.</param>
        /// <param name="fileNames">List of the file names to be loaded from.</param>
        public ImportSasTransformation(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            // This constructor starts in folder mode with the listed file names inside folderPath.
            this.InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        /// <summary>
        /// Gets or sets the input file definition.
        /// </summary>
        public InputFileDefinition InputFileDefinition
        {
            get { return this.inputFileDefinition; }
            set { this.inputFileDefinition = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether value labels should be used instead of the raw data.
        /// </summary>
        public bool UseLabels
        {
            get { return this.useLabels; }
            set { this.useLabels = value; }
        }

        /// <summary>
        /// Validates the properties of the import.
        /// </summary>
        /// <param name="proj">Root transformation object for the project.</param>
        /// <param name="res">Error collection to be filled in.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            this.InputFileDefinition.ValidateProperties(res, proj.Parameters);
        }

        /// <summary>
        /// Gets description of the import.
        /// </summary>
        public override string Description
        {
            get
            {
                // The description is produced only after validation passes. Otherwise null is
                // returned, and the same rule applies to InputOutputDescription.
                if (this.ArePropertiesValid)
                {
                    // ToString(true) gives the longer form used in sentences, while
                    // InputOutputDescription uses ToString(false).
                    return "Import " + this.InputFileDefinition.ToString(true) + ".";
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input and output description of the transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return new InputOutputDescription("File", this.InputFileDefinition.ToString(false));
                }

                return null;
            }
        }

        /// <summary>
        /// Collects column names for every table referenced from this transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.InputFileDefinition.CollectColumnNames(this.RefColumnNames);
        }

        /// <summary>
        /// Collect parameter names used in this transformation.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.InputFileDefinition.CollectParameterNames(this.RefParameterNames);
        }

        /// <summary>
        /// Reads the import's data from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="data">The <see cref="XElement"/> containing the import properties.</param>
        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element(XName.Get("InputFileDefinition")));
            // False is used when the attribute is missing, matching the field's initial value.
            this.UseLabels = data.GetXAttributeBoolValue("useLabels", false);
        }

        /// <summary>
        /// Saves the import's data to an <see cref="XElement"/>.
        /// </summary>
        /// <param name="name">The name of the resulting <see cref="XElement"/>.</param>
        /// <returns>Resulting <see cref="XElement"/>.</returns>
        public override XElement Save(string name)
        {
            // The base element is created first, and the step's own settings are appended to it.
            // ReadOverride later reads them back under the same names.
            XElement data = base.Save(name);
            data.Add(
                this.InputFileDefinition.Save("InputFileDefinition"),
                new XAttribute("useLabels", this.UseLabels));
            return data;
        }

        /// <summary>
        /// Generates documentation for this transformation.
        /// </summary>
        /// <param name="step">An output section to add documentation to.</param>
        /// <param name="appendices">Appendices where detailed information should be placed.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The wording depends on whether the definition points to a single file or to a
            // folder. For example, folder mode gives "Loads data from the folder described below."
            step.Description.AddText(string.Format("Loads data from the {0} described below.", this.InputFileDefinition.Mode == InputFileMode.File ? "file" : "folder"), null);

            this.InputFileDefinition.GenerateDocumentation(step);

            // The file name is added after the definition's own documentation, so it follows that
            // text in the description.
            step.Description.AddFileName(this.InputFileDefinition.ToString(false));

            if (this.UseLabels)
            {
                step.Description.AddText("Labels will be used instead of raw data wherever available.", null);
            }
        }

        /// <summary>
        /// Gets filter for file type of the import.
        /// </summary>
        public string Filter
        {
            // This is a standard file-dialog filter of the form "label|pattern".
            get { return "Data Files (*.sas7bdat)|*.sas7bdat"; }
        }

        /// <summary>
        /// Gets the default extension for file name of the import's source.
        /// </summary>
        public string DefaultExtension
        {
            get { return ".sas7bdat"; }
        }

        /// <summary>
        /// Gets the extensions to search for file name of the import's source.
        /// </summary>
        public string SearchExtensions
        {
            get { return ".sas7bdat"; }
        }
    }

    /// <summary>
    /// Import SharePoint list transformation.
    /// </summary>
    [ActionCategory("Import", "Cloud")]
    [DisplayName("Import SharePoint list"), HelpTopic("importsharepointlist")]
    [MiniHelp("Import a SharePoint list or its view.")]
    public class ImportSharePointListTransformation : ActionBase, IActionWithDataConnector
    {
        /// <summary>
        /// All members start with fresh instances, so validation, saving and documentation can use
        /// them without null checks until a setter replaces them.
        /// </summary>
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private TypifiedText listTitle = new TypifiedText(TypifiedTextType.List);
        private ImportSharePointListMode mode;
        private TypifiedText viewTitle = new TypifiedText(TypifiedTextType.List);
        private StringCollection columnTitles = new StringCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSharePointListTransformation"/> class.
        /// </summary>
        public ImportSharePointListTransformation()
            : base(1, 1)
        {
        }

        /// <summary>
        /// Gets or sets the definition of the import's data connector.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.dataConnectorDefinition; }
            set { this.dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the SharePoint import list title with a possible substitution definition.
        /// </summary>
        public TypifiedText ListTitle
        {
            get { return this.listTitle; }
            set { this.listTitle = value; }
        }

        /// <summary>
        /// Gets or sets the import mode.
        /// </summary>
        public ImportSharePointListMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// Gets or sets ths title of the selected list view title with a possible substitution definition.
        /// </summary>
        public TypifiedText ViewTitle
        {
            get { return this.viewTitle; }
            set { this.viewTitle = value; }
        }

        /// <summary>
        /// Gets or sets a list of the columns titles to be imported.
        /// </summary>
        public StringCollection ColumnTitles
        {
            get { return this.columnTitles; }
            set { this.columnTitles = value; }
        }

        /// <summary>
        /// Validates the properties of the import.
        /// </summary>
        /// <param name="proj">Root transformation object for the project.</param>
        /// <param name="res">Error collection to be filled in.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            this.DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "SharePoint instance");
            this.ListTitle.ValidateProperties(res, "SharePoint list title", true, proj.Parameters);

            // The view title is required only in SelectedView mode. The column list must hold at
            // least one title only in SelectedColumns mode, and DefaultView needs neither.
            if (this.Mode == ImportSharePointListMode.SelectedView)
            {
                this.ViewTitle.ValidateProperties(res, "view title", true, proj.Parameters);
            }
            else if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {
                if (!this.ColumnTitles.Any())
                {
                    res.Add("Please select at least one column.");
                }
            }
        }

        /// <summary>
        /// Gets the description of the import.
        /// </summary>
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    string viewSpec = string.Empty;
                    if (this.Mode == ImportSharePointListMode.DefaultView)
                    {
                        viewSpec = "a default view";
                    }
                    else if (this.Mode == ImportSharePointListMode.SelectedView)
                    {
                        viewSpec = this.ViewTitle.ToString(string.Empty);
                    }
                    else if (this.Mode == ImportSharePointListMode.SelectedColumns)
                    {
                        // Worked example: one column gives "just one column" and four give "4
                        // columns". The full text then reads "Import 4 columns of the list <title>
                        // via <connector>."
                        viewSpec = this.ColumnTitles.Count == 1 ? "just one column" : string.Format("{0} columns", this.ColumnTitles.Count);
                    }

                    return "Import " + viewSpec + " of the list " + this.ListTitle.ToString(string.Empty) + " via " + this.DataConnectorDefinition.Description + ".";
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input and output description of the transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return new InputOutputDescription("SharePoint list", this.DataConnectorDefinition.Description);
                }

                return null;
            }
        }

        /// <summary>
        /// Collects column names for every table referenced from this transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Column titles count as referenced column names only when specific columns are
            // chosen. In the view modes no column names are collected.
            if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {
                this.CollectColumnNames(this.ColumnTitles);
            }
        }

        /// <summary>
        /// Collect parameter names used in this transformation.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.ListTitle.CollectParameterNames(this.RefParameterNames);
            // The view title can contain parameter substitutions, but it is consulted only in
            // SelectedView mode.
            if (this.Mode == ImportSharePointListMode.SelectedView)
            {
                this.ViewTitle.CollectParameterNames(this.RefParameterNames);
            }
        }

        /// <summary>
        /// Reads the import's data from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="data">The <see cref="XElement"/> containing the import properties.</param>
        public override void ReadOverride(XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element(XName.Get("ConnectorDefinition")));
            this.ListTitle.Read(data.Element(XName.Get("ListTitle")));

            // The mode must be read before the optional elements because it decides which of them
            // exist. DefaultView is the fallback when the attribute is absent.
            this.Mode = data.GetXAttributeEnumValue<ImportSharePointListMode>("mode", ImportSharePointListMode.DefaultView);

            // Only the element belonging to the current mode is read. ViewTitle or ColumnTitles
            // for another mode keep whatever they already held.
            if (this.Mode == ImportSharePointListMode.SelectedView)
            {
                this.ViewTitle.Read(data.Element(XName.Get("ViewTitle")));
            }
            else if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {                
                this.ColumnTitles.Read(data.Element(XName.Get("ColumnTitles")));
            }
        }

        /// <summary>
        /// Saves the import's data to an <see cref="XElement"/>.
        /// </summary>
        /// <param name="name">The name of the resulting <see cref="XElement"/>.</param>
        /// <returns>Resulting <see cref="XElement"/>.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            data.Add(
                this.DataConnectorDefinition.Save("ConnectorDefinition"),
                this.ListTitle.Save("ListTitle"),
                new XAttribute("mode", this.Mode));

            // Like ReadOverride, only the mode-specific part is written. A view title or column
            // list for an inactive mode is not saved.
            if (this.Mode == ImportSharePointListMode.SelectedView)
            {
                data.Add(this.ViewTitle.Save("ViewTitle"));
            }
            else if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {
                data.Add(this.ColumnTitles.Save("ColumnTitles"));
            }

            return data;
        }

        /// <summary>
        /// Generates documentation for this transformation.
        /// </summary>
        /// <param name="step">An output section to add documentation to.</param>
        /// <param name="appendices">Appendices where detailed information should be placed.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            string viewSpec = string.Empty;
            if (this.Mode == ImportSharePointListMode.DefaultView)
            {
                viewSpec = "a default view";
            }
            else if (this.Mode == ImportSharePointListMode.SelectedView)
            {
                viewSpec = this.ViewTitle.ToString(string.Empty);
            }
            else if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {
                // QuantityString builds the count phrase. The trailing "selected below," points to
                // the bullet list added at the end of this method.
                viewSpec = this.ColumnTitles.QuantityString("column") + ", selected below,";
            }

            step.Description.AddText("Import " + viewSpec + " of the list " + this.ListTitle.ToString(string.Empty) + " via " + this.DataConnectorDefinition.Description + ".", null);

            // The column list is added only in SelectedColumns mode, matching the wording chosen
            // above.
            if (this.Mode == ImportSharePointListMode.SelectedColumns)
            {
                step.Items.Add(new Documentation.List(ListType.Unordered, this.ColumnTitles));
            }
        }
    }

    /// <summary>
    /// Defines import from a file.
    /// </summary>
    [DisplayName("Import SPSS file"), MiniHelp("Import a SPSS/PSPP file (.sav)."), HelpTopic("importspss"), ActionCategory("Import", "File")]
    public class ImportSpssTransformation : ActionBase, IActionWithInputFile
    {
        private InputFileDefinition inputFileDefinition;
        private bool useValueLabels = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSpssTransformation"/> class.
        /// </summary>
        public ImportSpssTransformation()
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSpssTransformation"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file to be loaded from.</param>
        public ImportSpssTransformation(string fileName)
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSpssTransformation"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path to be loaded from.</param>
        /// <param name="fileNames">List of the file names to be loaded from.</param>
        public ImportSpssTransformation(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        /// <summary>
        /// Gets or sets the input file definition.
        /// </summary>
        public InputFileDefinition InputFileDefinition
        {
            get { return this.inputFileDefinition; }
            set { this.inputFileDefinition = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether value labels should be used instead of the raw data.
        /// </summary>
        public bool UseValueLabels
        {
            get { return this.useValueLabels; }
            set { this.useValueLabels = value; }
        }

        /// <summary>
        /// Validates the properties of the import.
        /// </summary>
        /// <param name="proj">Root transformation object for the project.</param>
        /// <param name="res">Error collection to be filled in.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            this.InputFileDefinition.ValidateProperties(res, proj.Parameters);
        }

        /// <summary>
        /// Gets description of the import.
        /// </summary>
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return "Import " + this.InputFileDefinition.ToString(true) + ".";
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input and output description of the transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return new InputOutputDescription("File", this.InputFileDefinition.ToString(false));
                }

                return null;
            }
        }

        /// <summary>
        /// Collects column names for every table referenced from this transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.InputFileDefinition.CollectColumnNames(this.RefColumnNames);
        }

        /// <summary>
        /// Collect parameter names used in this transformation.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.InputFileDefinition.CollectParameterNames(this.RefParameterNames);
        }

        /// <summary>
        /// Reads the import's data from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="data">The <see cref="XElement"/> containing the import properties.</param>
        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element(XName.Get("InputFileDefinition")));
            // The attribute name differs from the SAS step ("useValueLabels" rather than
            // "useLabels"), so the two settings elements are not interchangeable.
            this.UseValueLabels = data.GetXAttributeBoolValue("useValueLabels", false);
        }

        /// <summary>
        /// Saves the import's data to an <see cref="XElement"/>.
        /// </summary>
        /// <param name="name">The name of the resulting <see cref="XElement"/>.</param>
        /// <returns>Resulting <see cref="XElement"/>.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(
                this.InputFileDefinition.Save("InputFileDefinition"),
                new XAttribute("useValueLabels", this.UseValueLabels));
            return data;
        }

        /// <summary>
        /// Generates documentation for this transformation.
        /// </summary>
        /// <param name="step">An output section to add documentation to.</param>
        /// <param name="appendices">Appendices where detailed information should be placed.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The same file-or-folder wording is used as in the other file imports.
            step.Description.AddText(string.Format("Loads data from the {0} described below.", this.InputFileDefinition.Mode == InputFileMode.File ? "file" : "folder"), null);

            this.InputFileDefinition.GenerateDocumentation(step);

            if (this.UseValueLabels)
            {
                // The value-label note is written as its own paragraph, not appended to the
                // description text.
                step.AddParagraph("Value labels are used instead of the raw data wherever available.");
            }
        }

        /// <summary>
        /// Gets filter for file type of the import.
        /// </summary>
        public string Filter
        {
            get { return "Data Files (*.sav)|*.sav"; }
        }

        /// <summary>
        /// Gets the default extension for file name of the import's source.
        /// </summary>
        public string DefaultExtension
        {
            get { return ".sav"; }
        }

        /// <summary>
        /// Gets the extensions to search for file name of the import's source.
        /// </summary>
        public string SearchExtensions
        {
            get { return ".sav"; }
        }
    }

    /// <summary>
    /// Defines import of a table of a relational database.
    /// </summary>
    [HelpTopic("importsql")]
    [DisplayName("Import from database"), MiniHelp("Import table from a relational database using a visual query or custom SQL."), ActionCategory("Import", "Database")]
    public class ImportSqlTransformation : ActionBase, IActionWithDataConnector
    {
        private QueryLocationType queryLocationType = QueryLocationType.VisualEditor;
        private Query query;

        /// <summary>
        /// The connection to the database.
        /// </summary>
        public DataConnectorDefinition FileDataConnectorDefinition = new DataConnectorDefinition();

        // Locations
        private TypifiedPath fileName = new TypifiedPath();
        private TextEncoding fileEncoding = new TextEncoding();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSqlTransformation"/> class.
        /// </summary>
        public ImportSqlTransformation()
            : base(0, 1)
        {
            // The parameterless constructor supplies an empty query so visual-editor members have
            // an object to work with. The other constructor takes the caller's query as given.
            this.Query = new Query();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSqlTransformation"/> class.
        /// </summary>
        /// <param name="query">The query with properties already defined.</param>
        public ImportSqlTransformation(Query query)
            : base(0, 1)
        {
            this.Query = query;
        }

        /// <summary>
        /// Gets or sets the type of query location (user's editor or a CSV file).
        /// </summary>
        public QueryLocationType QueryLocationType
        {
            get { return this.queryLocationType; }
            set { this.queryLocationType = value; }
        }

        /// <summary>
        /// Gets a query being used (usually when QueryLocationType is VisualEditor).
        /// </summary>
        public Query Query
        {
            get { return this.query; }
            set { this.query = value; }
        }

        /// <summary>
        /// Gets or sets file name, if the QueryLocationType is not VisualEditor.
        /// </summary>
        public TypifiedPath FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        /// <summary>
        /// Gets or sets text encoding to use when reading the CSV file, if the QueryLocationType is Csv.
        /// </summary>
        public TextEncoding FileEncoding
        {
            get { return this.fileEncoding; }
            set { this.fileEncoding = value; }
        }

        /// <summary>
        /// Validates query properties before we allow a user to edit them or execute the project.
        /// </summary>
        /// <param name="proj">The current project.</param>
        /// <param name="res">The error collection.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Validation follows the same split as saving. In file mode the visual query is not
            // checked, and in visual-editor mode the file connector and file name are not checked.
            if (this.QueryLocationType == QueryLocationType.VisualEditor)
            {
                this.Query.ValidateProperties(proj, res);
            }
            else
            {
                this.FileDataConnectorDefinition.ValidateProperties(res, proj.Parameters, "database server");
                this.FileName.ValidateProperties(res, "file name", true, proj.Parameters);
            }
        }

        /// <summary>
        /// Gets a short transformation description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // A table name is named only for a simple-table visual query. Custom SQL and
                    // file-based queries get the generic wording, for example "Import from
                    // <connector description>".
                    if (this.QueryLocationType == QueryLocationType.VisualEditor && this.Query.QueryType == QueryType.SimpleTable)
                    {
                        return "Import " + this.Query.Model.TableName.InDoubleQuotes() + " from " + this.DataConnectorDefinition.Description;
                    }

                    return "Import from " + this.DataConnectorDefinition.Description;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input and output description of the transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    return new InputOutputDescription("Database", this.DataConnectorDefinition.Description);
                }

                return null;
            }
        }

        /// <summary>
        /// Collect parameter names used in this transformation.
        /// </summary>
        public override void CollectParameterNames()
        {
            // Only the parameters of the active location are collected, so parameters used only by
            // the inactive location are not reported as referenced.
            if (this.QueryLocationType == QueryLocationType.VisualEditor)
            {
                this.Query.CollectParameterNames(this.RefParameterNames);
            }
            else
            {
                this.FileDataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
                this.FileName.CollectParameterNames(this.RefParameterNames);
            }
        }

        /// <summary>
        /// Gets the data connector's definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                // Description, InputOutputDescription and GenerateDocumentation all read the
                // connector through this property. Switching QueryLocationType therefore changes
                // which connector they report without copying settings between the two. In
                // visual-editor mode the result depends on Query being non-null.
                return this.QueryLocationType == QueryLocationType.VisualEditor ? this.Query.DataConnectorDefinition : FileDataConnectorDefinition;
            }
        }

        /// <summary>
        /// Reads the import's data from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="data">The <see cref="XElement"/> containing the import properties.</param>
        public override void ReadOverride(XElement data)
        {
            // The location type must be read first because it decides which child elements are
            // read. Elements for the other location are ignored, and those members keep the values
            // they already had.
            this.QueryLocationType = data.GetXAttributeEnumValue<QueryLocationType>("type", QueryLocationType.VisualEditor);
            if (this.QueryLocationType == QueryLocationType.VisualEditor)
            {
                this.Query.Read(data.Element(XName.Get("Query")));
            }
            else
            {
                this.FileDataConnectorDefinition.Read(data.Element(XName.Get("ConnectorDefinition")));
                this.FileName.Read(data.Element(XName.Get("FileName")));
                this.FileEncoding.Read(data.Element(XName.Get("FileEncoding")));
            }
        }

        /// <summary>
        /// Writes the properties of the import to the XML.
        /// </summary>
        /// <param name="name">The name of the root element in the save file.</param>
        /// <returns>Root element.</returns>
        public override XElement Save(string name)
        {
            XElement x = base.Save(name);
            // The enum is written by name. ReadOverride parses it back with VisualEditor as the
            // fallback when the attribute is absent.
            x.Add(new XAttribute("type", this.QueryLocationType));

            // Only the settings of the active location are saved, mirroring ReadOverride. Settings
            // of the inactive location are lost after a save and reload.
            if (this.QueryLocationType == QueryLocationType.VisualEditor)
            {
                x.Add(this.Query.Save("Query"));
            }
            else
            {
                x.Add(this.FileDataConnectorDefinition.Save("ConnectorDefinition"));
                x.Add(this.FileName.Save("FileName"));
                x.Add(this.FileEncoding.Save("FileEncoding"));
            }

            return x;
        }

        /// <summary>
        /// Generates documentation for this transformation.
        /// </summary>
        /// <param name="step">An output section to add documentation to.</param>
        /// <param name="appendices">Appendices where detailed information should be placed.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // This goes through the DataConnectorDefinition property, so the documented connection
            // matches the active query location: the query's own connector for the visual editor,
            // the file connector otherwise.
            this.DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project, "Import from ", ".");

            if (this.QueryLocationType == QueryLocationType.VisualEditor)
            {
                // Only the visual-editor branch writes the query appendix. The line count limit
                // comes from the project that owns the table.
                this.Query.GenerateDocumentation(step, appendices, this.Table.Tab.Project.DocumentationQueryAppendixLineCount, this.Project);
            }
            else
            {
                step.Description.AddText("Use the query below.", null);
                step.Description.AddFileName(this.FileName.ToString(false));
                step.Description.AddText("It is encoded using " + this.FileEncoding.GenerateDocumentation() + ".", null);
            }
        }
    }

    /// <summary>
    /// Defines the XML import transformation.
    /// </summary>
    [HelpTopic("importxml"), DisplayName("Import XML file"), MiniHelp("Import data from an XML file."), ActionCategory("Import", "File")]
    public class ImportXmlTransformation : ActionBase, IActionWithInputFile
    {
        private InputFileDefinition inputFileDefinition;
        private string path = string.Empty;
        private DtdProcessing dtdProcessing;
        private DecimalSeparator decimalSeparator;
        private bool loadAllColumns = true;
        private StringCollection columnNames = new StringCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportXmlTransformation"/> class.
        /// </summary>
        public ImportXmlTransformation()
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportXmlTransformation"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file to be loaded from.</param>
        public ImportXmlTransformation(string fileName)
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportXmlTransformation"/> class.
        /// </summary>
        /// <param name="folderPath">The folder path to be loaded from.</param>
        /// <param name="fileNames">List of the file names to be loaded from.</param>
        public ImportXmlTransformation(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            this.InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        /// <summary>
        /// Gets or sets the input file definition.
        /// </summary>
        public InputFileDefinition InputFileDefinition
        {
            get { return this.inputFileDefinition; }
            set { this.inputFileDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the XPath expression.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// Gets or sets the DtdProcessing property of the input XML file.
        /// </summary>
        public DtdProcessing DtdProcessing
        {
            get { return this.dtdProcessing; }
            set { this.dtdProcessing = value; }
        }

        /// <summary>
        /// Gets or sets the decimal separator to be used to interpret the values of the XML file.
        /// </summary>
        public DecimalSeparator DecimalSeparator
        {
            get { return this.decimalSeparator; }
            set { this.decimalSeparator = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all non-empty columns should be loaded (true) or only the specific ones (false).
        /// </summary>
        public bool LoadAllColumns
        {
            get { return this.loadAllColumns; }
            set { this.loadAllColumns = value; }
        }

        /// <summary>
        /// Gets or sets a list of names of columns to be loaded.
        /// </summary>
        public StringCollection ColumnNames
        {
            get { return this.columnNames; }
            set { this.columnNames = value; }
        }

        /// <summary>
        /// Validates the properties of the import.
        /// </summary>
        /// <param name="proj">Root transformation object for the project.</param>
        /// <param name="res">Error collection to be filled in.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            this.InputFileDefinition.ValidateProperties(res, proj.Parameters);
            // An empty column list is an error only when specific columns are requested. With
            // LoadAllColumns set, ColumnNames is not checked.
            if (!this.LoadAllColumns && !this.ColumnNames.Any())
            {
                res.Add("Please select at least one column.");
            }
        }

        /// <summary>
        /// Gets description of the import.
        /// </summary>
        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // Worked example: one name gives "just one column", three names give "3
                    // columns", and LoadAllColumns gives "all columns" whatever the list holds.
                    string part = this.LoadAllColumns ? "all columns" : (this.ColumnNames.Count == 1 ? "just one column" : this.ColumnNames.Count + " columns");

                    return "Import " + part + " from " + this.InputFileDefinition.ToString(true) + ".";
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the input and output description of the transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // The same label is used for single-file and folder modes.
                    return new InputOutputDescription("XML folder", this.InputFileDefinition.ToString(false));
                }

                return null;
            }
        }

        /// <summary>
        /// Collects column names for every table referenced from this transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.InputFileDefinition.CollectColumnNames(this.RefColumnNames);
        }

        /// <summary>
        /// Collect parameter names used in this transformation.
        /// </summary>
        public override void CollectParameterNames()
        {            
            this.InputFileDefinition.CollectParameterNames(this.RefParameterNames);
        }

        /// <summary>
        /// Reads the import's data from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="data">The <see cref="XElement"/> containing the import properties.</param>
        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element(XName.Get("InputFileDefinition")));
            this.Path = data.GetXAttributeValue("path", true, false);
            // Prohibit is used when the attribute is missing. It is also the enum's zero value, so
            // a new instance and a loaded one without the attribute agree.
            this.DtdProcessing = data.GetXAttributeEnumValue<DtdProcessing>("dtdProcessing", DtdProcessing.Prohibit);
            this.DecimalSeparator = data.GetXAttributeEnumValue<DecimalSeparator>("decimalSeparator", DecimalSeparator.Point);
            // When the attribute is missing, the value read is false, which differs from the
            // field's initial value of true. Such a settings element loads in selected-columns
            // mode.
            this.LoadAllColumns = data.GetXAttributeBoolValue("loadAllColumns", false);
            // The columns element is written only when LoadAllColumns is false. It is read only
            // when that element is present, so ColumnNames keeps its previous contents otherwise.
            if (!this.LoadAllColumns && data.Element(XName.Get("columns")) != null)
            {
                this.ColumnNames.Read(data.Element(XName.Get("columns")));
            }
        }

        /// <summary>
        /// Saves the import's data to an <see cref="XElement"/>.
        /// </summary>
        /// <param name="name">The name of the resulting <see cref="XElement"/>.</param>
        /// <returns>Resulting <see cref="XElement"/>.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(
                this.InputFileDefinition.Save("InputFileDefinition"),
                new XAttribute("path", this.Path),
                new XAttribute("dtdProcessing", this.DtdProcessing),
                new XAttribute("decimalSeparator", this.DecimalSeparator),
                new XAttribute("loadAllColumns", this.LoadAllColumns));
            // Column names are saved only in selected-columns mode, matching the guard in
            // ReadOverride.
            if (!this.LoadAllColumns)
            {
                data.Add(this.ColumnNames.Save("columns"));
            }

            return data;
        }

        /// <summary>
        /// Generates documentation for this transformation.
        /// </summary>
        /// <param name="step">An output section to add documentation to.</param>
        /// <param name="appendices">Appendices where detailed information should be placed.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // Worked example: selecting 2 columns from a folder gives "Loads <2 columns phrase>,
            // selected below, from the folder described below."
            step.Description.AddText(string.Format("Loads {0} from the {1} described below.", this.LoadAllColumns ? "all columns" : this.ColumnNames.QuantityString("column") + ", selected below,", this.InputFileDefinition.Mode == InputFileMode.File ? "file" : "folder"), null);

            this.InputFileDefinition.GenerateDocumentation(step);

            string parameters = "The data is loaded";
            parameters += ", starting with the XML node which is result of the XPath expression " + this.Path.InDoubleQuotes();
            // The map covers the three defined DtdProcessing values. Any other value stored in the
            // property makes the indexer on the next line throw KeyNotFoundException.
            Dictionary<DtdProcessing, string> processingNames = new Dictionary<DtdProcessing, string> { { DtdProcessing.Prohibit, "do not allow any DTD" }, { DtdProcessing.Ignore, "ignore the DTD section" }, { DtdProcessing.Parse, "parse the DTD section" } };
            // Each clause starts with a comma, so the finished sentence reads as one list. For
            // example: "The data is loaded, starting with ..., assuming that do not allow any DTD,
            // and using ... as the decimal symbol."
            parameters += ", assuming that " + processingNames[this.DtdProcessing];
            parameters += ", and using " + this.DecimalSeparator.GetEnumDescription().ToLower() + " as the decimal symbol";
            parameters += ".";
            step.Description.AddText(parameters, null);

            // The bullet list of columns follows the "selected below" wording used in the opening
            // sentence.
            if (!this.LoadAllColumns)
            {
                step.Items.Add(new Documentation.List(ListType.Unordered, this.ColumnNames));
            }
        }

        /// <summary>
        /// Gets filter for file type of the import.
        /// </summary>
        public string Filter
        {
            get { return "Data Files (*.xml)|*.xml"; }
        }

        /// <summary>
        /// Gets the default extension for file name of the import's source.
        /// </summary>
        public string DefaultExtension
        {
            get { return ".xml"; }
        }

        /// <summary>
        /// Gets the extensions to search for file name of the import's source.
        /// </summary>
        public string SearchExtensions
        {
            get { return ".xml"; }
        }
    }
}
