using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Extensions;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A transformation that exports dataset into a native EasyMorph file
    /// </summary>
    [DisplayName("Export dataset")]
    [ActionCategory("Export", "File")]
    [HelpTopic("exportdataset")]
    [MiniHelp("Export dataset into a file in native EasyMorph format.")]
    public class ExportDatasetTransformation : ActionBase
    {
        #region Fields

        DatasetImportExportMode mode;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of the transformation
        /// </summary>
        public ExportDatasetTransformation()
            : base(inputCount: 1, outputCount: 1)
        {
        }

        #endregion

        /// <summary>
        /// Export mode (local or server)
        /// </summary>
        public DatasetImportExportMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        #region Properties

        /// <summary>
        /// Expression defining the local file path
        /// </summary>
        public TypifiedPath FileName { get; set; } = new TypifiedPath();

        /// <summary>
        /// What to do if local file exists
        /// </summary>
        public FileExistsActionWithRename FileExistsAction { get; set; } = FileExistsActionWithRename.HaltProjectExecution;

        /// <summary>
        /// Connection definition for server store
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

        /// <summary>
        /// Expression defining the path of remote file
        /// </summary>
        public TypifiedText ServerFilePath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// What to do if the remote file exists
        /// </summary>
        public FileExistsAction ServerFileExistsAction { get; set; } = FileExistsAction.HaltProjectExecution;

        #endregion

        /// <summary>
        /// Validates transformation properties
        /// </summary>
        /// <param name="proj">Project the transformation belongs to</param>
        /// <param name="res">Object the results of the validation should be added to.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Only the settings of the active mode are checked; the others may be empty.
            if( Mode == DatasetImportExportMode.Local )
            {
                FileName.ValidateProperties(res, nameof(FileName), true, proj.Parameters);
            }
            else
            {
                DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "Connection settings");
                ServerFilePath.ValidateProperties(res, nameof(ServerFilePath), true, proj.Parameters);
            }
        }

        /// <summary>
        /// Gets a description of the operation
        /// </summary>
        public override string Description
        {
            get
            {
                if( ArePropertiesValid )
                {
                    if( Mode == DatasetImportExportMode.Local )
                    {
                        return "Export dataset to " + FileName.ToString(true);
                    }
                    // Server mode describes the path with an empty placeholder label, then the
                    // connector.
                    return "Export dataset to " + ServerFilePath.ToString(string.Empty) + "; " + DataConnectorDefinition.Description;
                }
                return null;
            }
        }

        /// <summary>
        /// Sets InputOutputDescription of a transformation.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if( ArePropertiesValid )
                {
                    // In server mode the path shows "File location" when no value is set.
                    var fileName = Mode == DatasetImportExportMode.Local ? FileName.ToString(false) : ServerFilePath.ToString("File location") + "; " + DataConnectorDefinition.Description;
                    return new InputOutputDescription ("File name", fileName);
                }
                return null;
            }
        }

        /// <summary>
        /// Indicates if the operation affects the output of other operations
        /// </summary>
        public override bool CausesSideEffects => !IsSkipped;

        /// <summary>
        /// Tells the system that it needs to collect parameter names referenced by the operation
        /// </summary>
        public override void CollectParameterNames()
        {
            if( Mode == DatasetImportExportMode.Local )
            {
                FileName.CollectParameterNames(RefParameterNames);
            }
            else
            {
                DataConnectorDefinition.CollectParameterNames(RefParameterNames);
                ServerFilePath.CollectParameterNames(RefParameterNames);
            }
        }
        
        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public override void ReadOverride(XElement data)
        {
            // Local is the default when Mode is absent.
            Mode = data.GetXAttributeEnumValue<DatasetImportExportMode>("Mode", DatasetImportExportMode.Local);
            // Only the active mode's settings are read; the inactive ones keep their defaults.
            if( Mode == DatasetImportExportMode.Local )
            {
                FileName.Read(data.Element("FileName"));
                FileExistsAction = data.GetXAttributeEnumValue<FileExistsActionWithRename>("FileExistsAction", FileExistsActionWithRename.HaltProjectExecution);
            }
            else
            {
                DataConnectorDefinition.Read(data.Element("DataConnector"));
                ServerFilePath.Read(data.Element("ServerFilePath"));
                ServerFileExistsAction = data.GetXAttributeEnumValue<FileExistsAction>("ServerFileExistsAction", FileExistsAction.HaltProjectExecution);
            }
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public override XElement Save(string name)
        {
            var x = base.Save(name);
            // Mode is written first and decides which group of settings follows, matching
            // ReadOverride.
            x.Add(new XAttribute("Mode", Mode.ToString()));
            if( Mode == DatasetImportExportMode.Local )
            {
                x.Add(
                    FileName.Save("FileName"),
                    new XAttribute("FileExistsAction", FileExistsAction)
                );
            }
            else
            {
                x.Add(
                    DataConnectorDefinition.Save("DataConnector"),
                    ServerFilePath.Save("ServerFilePath"),
                    new XAttribute("ServerFileExistsAction", ServerFileExistsAction)
                );
            }
            return x;
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        /// <param name="appendices">(<c>optional</c>) Appendices of the project documentation. Contains extended description of data source, data transformations, charts, parameters, and actions other than step descriptions.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            if( Mode == DatasetImportExportMode.Local )
            {
                step.Description.AddText("Export dataset to file ");
                step.Description.AddFileName(FileName.ToString(false));
                step.Description.AddText("; ");
                step.AddParagraph(((Paragraph)null).DocFileExistsClause(FileExistsAction));
            }
            else
            {
                // The connector documentation is rendered for the server data connector type, with
                // the given prefix and suffix.
                DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(step.Description, this.Project, "Export dataset to server ", "; ");
                step.Description.AddText("Server file path " + ServerFilePath.ToString(string.Empty) + "; ");
                // Server mode has its own file-exists enum, without a rename option.
                step.AddParagraph(((Paragraph)null).DocFileExistsClause(ServerFileExistsAction));
            }
        }

    }
}
