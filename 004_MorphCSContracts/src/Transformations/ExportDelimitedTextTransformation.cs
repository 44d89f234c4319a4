namespace Morph.CSContracts.Transformations
{
    using System;
    using System.Xml.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;

    /// <summary>
    /// An action that exports the current dataset into a delimited text file.
    /// </summary>
    [MiniHelp("Export current dataset into a delimited text file (e.g. in CSV format).")]
    [DisplayName("Export into delimited text file"), ActionCategory("Export", "File")]
    [HelpTopic("exportdelimitedtext")]
    public class ExportDelimitedTextTransformation : ActionBase
    {
        /// <summary>
        /// The file name.
        /// </summary>
        private TypifiedPath fileName = new TypifiedPath();

        /// <summary>
        /// The separator.
        /// </summary>
        private TextSeparator separator = new TextSeparator();

        /// <summary>
        /// The encoding.
        /// </summary>
        private TextEncoding encoding = new TextEncoding();

        /// <summary>
        /// True to not write the BOM, defaults to false.
        /// </summary>
        private bool dontWriteBom;

        /// <summary>
        /// The decimal separator.
        /// </summary>
        private DecimalSeparator decimalSeparator;

        /// <summary>
        /// The wrap text mode.
        /// </summary>
        private WrapTextMode wrapTextMode;

        /// <summary>
        /// True to exclude column headers.
        /// </summary>
        private bool excludeColumnHeaders;

        /// <summary>
        /// True to preserve formatting.
        /// </summary>
        private bool preserveFormatting;

        /// <summary>
        /// The file exists action
        /// </summary>
        private FileExistsActionWithRename fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDelimitedTextTransformation"/> class.
        /// </summary>
        public ExportDelimitedTextTransformation() : base(1, 1)
        {
        }

        /// <summary>
        /// Gets or sets name of the file.
        /// </summary>
        public TypifiedPath FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Gets or sets the separator.
        /// </summary>
        public TextSeparator Separator
        {
            get { return separator; }
            set { separator = value; }
        }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        public TextEncoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        /// <summary>
        /// Gets or sets whether the BOM should be written or not, defaults to false.
        /// </summary>
        /// <value><c>true</c> if the BOM should not be written; otherwise, <c>false</c>.</value>
        public bool DontWriteBom
        {
            get { return dontWriteBom; }
            set { dontWriteBom = value; }
        }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        public DecimalSeparator DecimalSeparator
        {
            get { return decimalSeparator; }
            set { decimalSeparator = value; }
        }

        /// <summary>
        /// Gets or sets the wrap text mode.
        /// </summary>
        /// <value>The wrap text mode.</value>
        public WrapTextMode WrapTextMode
        {
            get { return wrapTextMode; }
            set { wrapTextMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether column headers should be excluded.
        /// </summary>
        /// <value><c>true</c> if column headers should be excluded; otherwise, <c>false</c>.</value>
        public bool DontWriteColumnHeaders
        {
            get { return excludeColumnHeaders; }
            set { excludeColumnHeaders = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether formatting should be preseved when exporting, e.g. to delimited text.
        /// </summary>
        public bool PreserveFormatting
        {
            get { return preserveFormatting; }
            set { preserveFormatting = value; }
        }

        /// <summary>
        /// Gets or sets the export file mode.
        /// </summary>
        /// <value>The export file mode.</value>
        public ExportFileMode ExportFileMode { get; set; }

        /// <summary>
        /// Gets or sets the action to take when the file exists.
        /// </summary>
        /// <value>The file exists action.</value>
        public FileExistsActionWithRename FileExistsAction
        {
            get { return fileExistsAction; }
            set { fileExistsAction = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">List of errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            FileName.ValidateProperties(res, "File or directory name", true, proj.Parameters);
            Separator.ValidateProperties(res);
        }

        /// <summary>
        /// Gets the description of this step.
        /// </summary>
        /// <returns></returns>
        public override string Description
        {
            get
            {
                if(!ArePropertiesValid)
                {
                    return null;
                }

                return "Write the current dataset to " + FileName.ToString(true);
            }
        }

        /// <summary>
        /// Gets the input/output description.
        /// </summary>
        /// <value>The input/output description.</value>
        public override Morph.CSContracts.Documentation.InputOutputDescription InputOutputDescription
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return new Morph.CSContracts.Documentation.InputOutputDescription("Current dataset", FileName.ToString(false));
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the transformation has side effects.
        /// </summary>
        /// <value>
        ///   <c>True</c> if the results must be completely evaluated.
        /// </value>
        public override bool CausesSideEffects => !IsSkipped;

        /// <summary>
        /// Collects the parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            FileName.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Reads the transformation properties of derived classes from XML.
        /// </summary>
        /// <param name="data">The XML data to read from.</param>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element(nameNodeDestination));
            Separator.Read(data.Element(nameNodeSeparator));
            Encoding.Read(data.Element(nameNodeEncoding));
            // The BOM flag is read only when the encoding supports a BOM; otherwise DontWriteBom
            // keeps its current value, false for a new instance.
            if (Encoding.CanWriteBom)
            {
                DontWriteBom = XmlUtil.GetXAttributeBoolValue(data, "no-bom", false);
            }

            DecimalSeparator = XmlUtil.GetXAttributeEnumValue(data, "decimal-separator", Morph.CSContracts.DecimalSeparator.Point);
            WrapTextMode = XmlUtil.GetXAttributeEnumValue(data, "wrap-text", Morph.CSContracts.WrapTextMode.Auto);
            DontWriteColumnHeaders = XmlUtil.GetXAttributeBoolValue(data, "no-headers", false);
            PreserveFormatting = XmlUtil.GetXAttributeBoolValue(data, "preserve-formatting", false);
            // A missing attribute means Create, so files saved without this attribute keep the
            // create behaviour.
            ExportFileMode = XmlUtil.GetXAttributeEnumValue(data, "export-file-mode", Morph.CSContracts.ExportFileMode.Create);
            // FileExistsAction only applies in Create mode and is saved only then, so other modes
            // keep the default HaltProjectExecution after a load.
            if (this.ExportFileMode == Morph.CSContracts.ExportFileMode.Create)
            {
                this.FileExistsAction = XmlUtil.GetXAttributeEnumValue(data, "file-exists-action", FileExistsActionWithRename.HaltProjectExecution);
            }
        }

        /// <summary>
        /// Saves the transformation properties of derived classes into XML.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The XML element.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(FileName.Save(nameNodeDestination), Separator.Save(nameNodeSeparator), Encoding.Save(nameNodeEncoding), new XAttribute("decimal-separator", DecimalSeparator), new XAttribute("wrap-text", WrapTextMode), new XAttribute("no-headers", DontWriteColumnHeaders), new XAttribute("preserve-formatting", PreserveFormatting), new XAttribute("export-file-mode", ExportFileMode));
            // Writing no-bom only for encodings that support a BOM keeps Save symmetric with
            // ReadOverride.
            if (Encoding.CanWriteBom)
            {
                data.Add(new XAttribute("no-bom", DontWriteBom));
            }

            if (this.ExportFileMode == Morph.CSContracts.ExportFileMode.Create)
            {
                data.Add(new XAttribute("file-exists-action", this.FileExistsAction));
            }

            return data;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step to which the documentation should be appended.</param>
        /// <param name="appendices">The documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Then write delimited text to ", null);
            step.Description.AddFileName(FileName.ToString(quoted: false));
            string text = "";
            // The text is built as one sentence of comma-separated clauses and closed with a
            // single full stop at the end.
            text += Separator.GenerateDocumentation(false);
            text = text + ", encoded as " + Encoding.GenerateDocumentation();
            text = text + " with decimal separator " + EnumUtil.GetEnumDescription(DecimalSeparator).ToLower();
            if (WrapTextMode == Morph.CSContracts.WrapTextMode.Everything)
            {
                text += ", wrapping all text columns";
            }

            if (DontWriteColumnHeaders)
            {
                text += ", without writing a header row";
            }

            if (PreserveFormatting)
            {
                text += ", preserving formatting";
            }

            // The export-mode clause is added only when formatting is preserved, and any mode
            // other than Create is named CreateNewSuffixedFile.
            if (PreserveFormatting)
            {
                text = text + ", and exporting the file using mode " + ((ExportFileMode == Morph.CSContracts.ExportFileMode.Create) ? "Create" : "CreateNewSuffixedFile");
            }

            if (Encoding.CanWriteBom && DontWriteBom)
            {
                // When this clause is added, the final full stop below closes the sentence after it.
                text += ", without including the BOM";
            }

            text += ".";
            step.Description.AddText(text, null);
            // The file-exists hint is documented only in Create mode, matching where
            // FileExistsAction is saved.
            if (this.ExportFileMode == Morph.CSContracts.ExportFileMode.Create)
            {
                StepHelper.AddHint(step.Description, this.FileExistsAction);
            }
        }
    }
}
