/*
 * Exports one column of the single input dataset to a text file. Options cover encoding, byte
 * order mark, decimal separator, a header line, format preservation, an export mode and what to do
 * when the file exists. The properties are plain fields; the logic sits in ReadOverride, Save and
 * GenerateDocumentation. These three treat DontWriteBom as present only when the encoding can
 * write a BOM, and FileExistsOption only when the mode is Create. The file path feeds validation,
 * column and parameter collection, and a single outbound path dependency.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Export as plain text")]
    [HelpTopic("exportplaintext")]
    [MiniHelp("Export a column into a file as plain text.")]
    [ActionCategory("Export", "File")]
    [ActionCapability(ActionCapability.ExportData)]
    [System(KnownSystem.TextFile)]
    public class ExportPlainTextAction : ActionBase, IActionWithPathDependencies, IActionWithInitializableColumn, IActionWithDecimalSeparator
    {
        /// <summary>
        /// Starts empty so that InitializeColumnName can fill it in once.
        /// </summary>
        string _columnName = string.Empty;
        TypifiedPath _fileName = new TypifiedPath();
        TextEncoding _encoding = new TextEncoding();
        bool _dontWriteBom;
        DecimalSeparator _decimalSeparator;
        bool _writeColumnHeader;
        bool _preserveFormatting;
        ExportPlainTextMode _exportMode;
        /// <summary>
        /// Used when the mode is Create and no FileExistsOption attribute is stored.
        /// </summary>
        FileExistsOptionWithRename _fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #region Construtor

        public ExportPlainTextAction()
            : base(1, 1)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this._columnName;
            }
            set
            {
                this._columnName = value;
            }
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public TypifiedPath FileName
        {
            get
            {
                return this._fileName;
            }
            set
            {
                this._fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        public TextEncoding Encoding
        {
            get
            {
                return this._encoding;
            }
            set
            {
                this._encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether BOM will be written if encoding is with BOM.
        /// </summary>
        public bool DontWriteBom
        {
            get
            {
                return this._dontWriteBom;
            }
            set
            {
                this._dontWriteBom = value;
            }
        }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        public DecimalSeparator DecimalSeparator
        {
            get
            {
                return this._decimalSeparator;
            }
            set
            {
                this._decimalSeparator = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether column header will be written.
        /// </summary>
        public bool WriteColumnHeader
        {
            get
            {
                return this._writeColumnHeader;
            }
            set
            {
                this._writeColumnHeader = value;
            }
        }

        /// <summary>
        /// Gets or sets the preserve formatting.
        /// </summary>
        public bool PreserveFormatting
        {
            get
            {
                return this._preserveFormatting;
            }
            set
            {
                this._preserveFormatting = value;
            }
        }

        /// <summary>
        /// Gets or sets the export mode.
        /// </summary>
        public ExportPlainTextMode ExportMode
        {
            get
            {
                return this._exportMode;
            }
            set
            {
                this._exportMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the file exists option.
        /// </summary>
        public FileExistsOptionWithRename FileExistsOption
        {
            get
            {
                return this._fileExistsOption;
            }
            set
            {
                this._fileExistsOption = value;
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Fills the column only when it is null or empty, so a name already chosen is never
        /// overwritten. For example, ColumnName "" with argument "Amount" becomes "Amount", while
        /// ColumnName "Id" stays "Id".
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(this.ColumnName))
            {
                this.ColumnName = columnName;
            }
        }


        /// <summary>
        /// Errors are added to res rather than thrown. The column name is required, and the file
        /// path is checked against the project, the module parameters and the first input.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, UINameTable.ColumnName, false);

            this.FileName.ValidateProperties(
                res, PropertyNames.FileName, true, this.Project, this.Module.Parameters, this.FirstInput, true);
        }

        public override string Description
        {
            get
            {
                // Yields null while any property is invalid; otherwise it names the column and the
                // target file.
                if (this.ArePropertiesValid)
                    return "Export as plain text from column " + ContractsUtil.ColumnName(this.ColumnName) + " into file " + FileName.ToString(true, ErrorText.TextFile) + ".";
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Returns null, not an empty description object, when any property is invalid.
                if (!this.ArePropertiesValid)
                    return null;

                return this.FileName.ToInputOutputDescription(UINameTable.FileDestination);
            }
        }

        public override bool CausesSideEffects
        {
            get { return true; }
        }

        /// <summary>
        /// Reports exactly one dependency: the destination file, resolved with the supplied
        /// parameters and the first input and marked outbound.
        /// </summary>
        public PathInfo[] CollectPathDependencies(Parameters.ParameterCollection parameters)
        {
            return new PathInfo[]
            {
                PathInfo.FromTypifiedPath(this.FileName, this.Project, parameters, this.FirstInput, false, DependencyKind.Outbound)
            };
        }

        /// <summary>
        /// Columns can be referenced both inside the path and as the exported column, so both are
        /// collected.
        /// </summary>
        public override void CollectColumnNames()
        {
            this.FileName.CollectColumnNames(this.RefColumnNames);
            CollectColumnNames(this.ColumnName);
        }

        /// <summary>
        /// Only the file path contributes parameter names; the column name is not scanned for them.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.FileName.CollectParameterNames(this.RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, XmlTagNames.ColumnName, true, false);
            this.FileName.Read(data.Element(UINameTable.FileName));
            this.Encoding.Read(data.Element(UINameTable.Encoding));
            // The BOM flag is read only when the encoding supports a BOM. Otherwise DontWriteBom
            // keeps its current value, which is false on a new instance.
            if (this.Encoding.CanWriteBom)
                this.DontWriteBom = XmlUtil.GetXAttributeBoolValue(data, XmlTagNames.DontWriteBom, false);
            // Missing attributes fall back to the point separator, no header, no preserved
            // formatting and Create mode.
            this.DecimalSeparator = XmlUtil.GetXAttributeEnumValue(data, XmlTagNames.DecimalSeparator, Morph.CSContracts.DecimalSeparator.Point);
            this.WriteColumnHeader = XmlUtil.GetXAttributeBoolValue(data, XmlTagNames.WriteColumnHeader, false);
            this.PreserveFormatting = XmlUtil.GetXAttributeBoolValue(data, XmlTagNames.PreserveFormatting, false);
            this.ExportMode = XmlUtil.GetXAttributeEnumValue(data, XmlTagNames.ExportMode, ExportPlainTextMode.Create);
            // FileExistsOption is stored only for Create mode, so it is read only in that case. In
            // other modes the current value stays.
            if (this.ExportMode == ExportPlainTextMode.Create)
            {
                this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, XmlTagNames.FileExistsOption, FileExistsOptionWithRename.HaltProjectExecution);
            }
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.AddStringAttributeIfNotEmpty(XmlTagNames.ColumnName, this.ColumnName, false);
            // The six values are added in one call; the order of attributes does not matter when
            // reading back by name.
            res.Add(
                FileName.Save(UINameTable.FileName), 
                Encoding.Save(UINameTable.Encoding),
                XmlUtil.CreateAttribute(XmlTagNames.DecimalSeparator, this.DecimalSeparator),
                XmlUtil.CreateAttribute(XmlTagNames.PreserveFormatting, this.PreserveFormatting),
                XmlUtil.CreateAttribute(XmlTagNames.WriteColumnHeader, this.WriteColumnHeader),
                XmlUtil.CreateAttribute(XmlTagNames.ExportMode, this.ExportMode));
            // Matches ReadOverride: the BOM flag is saved only when the encoding can write a BOM,
            // and the file-exists option only in Create mode.
            if (Encoding.CanWriteBom)
                res.Add(XmlUtil.CreateAttribute(XmlTagNames.DontWriteBom, this.DontWriteBom));
            if (this.ExportMode == ExportPlainTextMode.Create)
            {
                res.Add(XmlUtil.CreateAttribute(XmlTagNames.FileExistsOption, this.FileExistsOption));
            }
            return res;
        }

        /// <summary>
        /// FileName and Encoding are copied through their own Clone; the remaining fields are
        /// values or strings and are assigned directly.
        /// </summary>
        public override ActionBase Clone()
        {
            ExportPlainTextAction res = base.Clone<ExportPlainTextAction>();
            res.ColumnName = this.ColumnName;
            res.FileName = this.FileName.Clone();
            res.Encoding = this.Encoding.Clone();
            res.DontWriteBom = this.DontWriteBom;
            res.DecimalSeparator = this.DecimalSeparator;
            res.PreserveFormatting = this.PreserveFormatting;
            res.WriteColumnHeader = this.WriteColumnHeader;
            res.ExportMode = this.ExportMode;
            res.FileExistsOption = this.FileExistsOption;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Starts the description sentence, and the file name documentation completes it.
            step.Description.AddText("Export as plain text from column " + ContractsUtil.ColumnName(this.ColumnName) + " into file ");
            FileName.AddToDocumentation(step.Description, UINameTable.FileName, string.Empty);
            step.Description.AddText("Encoding: ");
            // Builds the rest of the text in x so that it is added as one piece after the file
            // name. For example, with a BOM-capable encoding and DontWriteBom false, "write BOM. "
            // follows the encoding text.
            string x = this.Encoding.GenerateDocumentation(UINameTable.TextEncoding) + ". ";
            if (this.Encoding.CanWriteBom)
            {
                x += this.DontWriteBom ? "Do not write BOM. " : "write BOM. ";
            }
            // The enum description is lowercased to fit mid-sentence.
            x += "Decimal separator is " + this.DecimalSeparator.GetEnumDescription().ToLower() + ".";
            if (WriteColumnHeader)
            {
                x += " Column header is written.";
            }
            // The sentence for this flag is long, but it is added only when formatting
            // preservation is on.
            if (this.PreserveFormatting)
                x += " Preserve column formats is enabled - if the column's format is date/time/timestamp, then " +
                    "Morph will attempt to write the data exactly as is, respecting the column format. (By default Morph would export all " +
                    "date, time, and timestamp values in ISO-8601 format regardless.)";
            x += " Mode: " + this.ExportMode.GetEnumDescription().ToLower() + ".";
            step.Description.AddText(x);
            // The file-exists option is documented only in Create mode, matching when it is saved.
            if (this.ExportMode == ExportPlainTextMode.Create)
            {
                step.Description.AddFileExistsOption(this.FileExistsOption);
            }

        }

        #endregion


    }
}
