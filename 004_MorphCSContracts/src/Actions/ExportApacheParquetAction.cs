using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// This action establishes export of the input dataset into a file
    /// in Apache Parquet format.
    /// </summary>
    [DisplayName("Export to Apache Parquet")]
    [HelpTopic("exportapacheparquet")]
    [MiniHelp("Export the current dataset into a .parquet file with metadata.")]
    [ActionCapability(ActionCapability.ExportData)]
    [Capabilities.System(KnownSystem.ApacheParquet)]
    [ActionCategory("Export", "File")]
    public class ExportApacheParquetAction : ActionBase, IActionWithPathDependencies
        {
        /// <summary>
        /// New actions halt the project when the file exists. ReadOverride instead uses Overwrite
        /// when the attribute is missing, so a loaded action can differ from a fresh one.
        /// </summary>
        TypifiedPath _fileName = new TypifiedPath();
        /// <summary>
        /// Holds the enum's zero value until set. ReadOverride uses Selected when the attribute is
        /// absent.
        /// </summary>
        ExportApacheParquetColumnsMode _columnsMode;
        ExportApacheParquetColumnCollection _columns = new ExportApacheParquetColumnCollection();
        ExportApacheParquetCellMismatchOption _cellMismatchOption;
        NameTextPairCollection _metadata = new NameTextPairCollection();
        ApacheParquetCompression _compression;
        FileExistsOptionWithRename _fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;
        
        /// <summary>
        /// Constructs the ExportApacheParquetAction item.
        /// </summary>
        public ExportApacheParquetAction() :
            base(1, 1)
            {
            }
                
        /// <summary>
        /// Gets or sets the path to the parquet file.
        /// </summary>
        public TypifiedPath FileName
            {
            get { return _fileName; }
            set { _fileName = value; }
            }

        /// <summary>
        /// Gets or sets the mode by which settings of columns
        /// of the output parquet file are defined.
        /// </summary>
        public ExportApacheParquetColumnsMode ColumnsMode
            {
            get { return _columnsMode; }
            set { _columnsMode = value; }
            }

        /// <summary>
        /// Gets or sets column definitions of this action.
        /// </summary>
        public ExportApacheParquetColumnCollection Columns
            {
            get { return _columns; }
            set { _columns = value; }
            }

        /// <summary>
        /// Gets or sets the option that defines action behavior when
        /// some cell data doesn't match column types.
        /// </summary>
        public ExportApacheParquetCellMismatchOption CellMismatchOption
            {
            get { return _cellMismatchOption; }
            set { _cellMismatchOption = value; }
            }

        /// <summary>
        /// Gets or sets metadata to be included in the output parquet file.
        /// </summary>
        public NameTextPairCollection Metadata
            {
            get { return _metadata; }
            set { _metadata = value; }
            }

        /// <summary>
        /// Gets or sets parquet column compression.
        /// </summary>
        public ApacheParquetCompression Compression
            {
            get { return _compression; }
            set { _compression = value; }
            }

        /// <summary>
        /// Gets or sets the behavior of the action if the destination
        /// file already exists.
        /// </summary>
        public FileExistsOptionWithRename FileExistsOption
            {
            get { return _fileExistsOption; }
            set { _fileExistsOption = value; }
            }

        /// <summary>
        /// Validates properties of the action.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
            {
            // The file name is required.
            FileName.ValidateProperties(res, "File Name", true, Project, Module.Parameters, FirstInput, true);
            
            // Column definitions matter only in Selected mode. There, an empty collection is an
            // error.
            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                Columns.ValidateProperties(res);

            // Metadata is validated in every mode because it is written to the file in every mode.
            Metadata.ValidateProperties(res, Module.Parameters, FirstInput, "name", "Metadata Value");
            }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public override string Description
            {
            get
                {
                if (ArePropertiesValid == false)
                    return null;

                return
                    "Export data into an Apache Parquet file " +
                    FileName.ToString(quoted: true);
                }
            }

        /// <summary>
        /// Gets a description of the input and output of the action.
        /// </summary>
        public override InputOutputDescription InputOutputDescription =>
            ArePropertiesValid ? FileName.ToInputOutputDescription("Parquet") : null;

        /// <summary>
        /// Gets whether the action causes side effects.
        /// </summary>
        public override bool CausesSideEffects
            {
            get { return true; }
            }

        /// <summary>
		/// Collects action's path dependencies.
		/// </summary>
		/// <param name="parameters">Parameters.</param>
		/// <returns>Action's path dependencies.</returns>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
            {
            // The only dependency is one outbound file. It is not a folder.
            PathInfo[] pathInfos = new PathInfo[]
				{
				 PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, isFolder: false, dependencyKind: DependencyKind.Outbound)
				};

            return pathInfos;
            }
 
        /// <summary>
        /// Collects the names of columns referenced by the action.
        /// </summary>
        public override void CollectColumnNames()
            {
            FileName.CollectColumnNames(RefColumnNames);
            // Column names are collected only when explicit columns are in effect.
            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                {
                Columns.CollectColumnNames(RefColumnNames);
                }
            Metadata.CollectColumnNames(RefColumnNames);
            }

        /// <summary>
        /// Collects the names of parameters referenced by the action.
        /// </summary>
        public override void CollectParameterNames()
            {
            FileName.CollectParameterNames(RefParameterNames);
            Metadata.CollectParameterNames(RefParameterNames);
            }

        /// <summary>
        /// Loads the action's settings from Project Xml.
        /// </summary>
        /// <param name="data">Xml representation.</param>
        public override void ReadOverride(XElement data)
            {
            FileName.Read(data.Element("OutputFile"));

            // A missing attribute means Selected. In other modes Columns and CellMismatchOption
            // are not read and keep their previous values.
            ColumnsMode = XmlUtil.GetXAttributeEnumValue(data, "columnsmode", ExportApacheParquetColumnsMode.Selected);
            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                {
                Columns.Read(data.Element("Columns"));
                // A missing option means Fail.
                CellMismatchOption = XmlUtil.GetXAttributeEnumValue(data, "cellmismatchoption", ExportApacheParquetCellMismatchOption.Fail);
                }

            Metadata.Read(data.Element("Metadata"));

            // A missing attribute means no compression.
            Compression = XmlUtil.GetXAttributeEnumValue(data, "compression", ApacheParquetCompression.Uncompressed);
            
            // A missing attribute means Overwrite, not the HaltProjectExecution used for new
            // actions.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "fileexistsoption", FileExistsOptionWithRename.Overwrite);
            }

        /// <summary>
        /// Creates an Xml representation of the action's data.
        /// </summary>
        /// <param name="name">Xml element name.</param>
        /// <returns>Xml representation.</returns>
        public override XElement Save(string name)
            {
            XElement el = base.Save(name);
            
            el.Add(
                FileName.Save("OutputFile"),
                XmlUtil.CreateAttribute("columnsmode", ColumnsMode),
                Metadata.Save("Metadata"),
                XmlUtil.CreateAttribute("compression", Compression),
                XmlUtil.CreateAttribute("fileexistsoption", FileExistsOption)
                );
            // Columns and the mismatch option are written only in Selected mode, matching
            // ReadOverride.
            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                el.Add(
                    Columns.Save("Columns"),
                    XmlUtil.CreateAttribute("cellmismatchoption", CellMismatchOption)
                    );

            return el;
            }

        /// <summary>
        /// Clones the action.
        /// </summary>
        /// <returns>The cloned ndoe.</returns>
        public override ActionBase Clone()
            {
            // Columns and the mismatch option are copied whatever the mode, unlike Save.
            var res = Clone<ExportApacheParquetAction>();

            res.FileName = FileName.Clone();
            res.ColumnsMode = ColumnsMode;
            res.Columns = Columns.Clone();
            res.Metadata = Metadata.Clone();
            res.CellMismatchOption = CellMismatchOption;
            res.Compression = Compression;
            res.FileExistsOption = FileExistsOption;

            return res;
            }

        /// <summary>
        /// Generates documentation on the action.
        /// </summary>
        /// <param name="step">Documentation step for the action.</param>
        /// <param name="appendices">Documentation appendices.</param>
        /// <param name="sharedDataConnectors">Shared data connectors
        /// declared in the project.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
            {
            // The wording depends on the mode: explicit definitions, or the dataset's current
            // names and types.
            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                step.Description.AddText(
                    "exports the dataset into the following Apache Parquet file ",
                    null);
            else
                step.Description.AddText(
                    "exports the dataset columns with their current names and types into Apache Parquet file ",
                    null);

            // The file name is wrapped in quotes.
            FileName.AddToDocumentation(step.Description, "\"", "\"");
            step.Description.AddText(
                ".",
                null);

            if (ColumnsMode == ExportApacheParquetColumnsMode.Selected)
                {
                Columns.GenerateDocumentation(step);
                // The enum description is lowercased to complete the sentence.
                step.AddParagraph(
                    "Missing dataset columns or mismatched cell content "
                    + EnumUtil.GetEnumDescription(CellMismatchOption).ToLower()
                    + "."
                    );
                }
            step.AddParagraph("File metadata is set as follows.");
            Metadata.GenerateDocumentation(step, "name", "Metadata Value");

            step.AddParagraph("Output file compression is set to " + EnumUtil.GetEnumDescription(Compression) + ".");
            // Appends the file-exists behaviour to the step description.
            step.Description.AddFileExistsOption(FileExistsOption);
            }
        }
    }
