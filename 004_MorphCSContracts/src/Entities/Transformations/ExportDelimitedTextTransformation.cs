/*
 * Configures an export of a table into a delimited text file, with settings for the separator,
 * encoding, quoting and header line. Two settings depend on others: CodePage is used only with
 * ANSI encoding, and CustomTextSeparator only with a Custom separator. Save writes these two
 * attributes only in those cases, and ReadOverride reads them only in the same cases.
 * GenerateDocumentation builds a single sentence covering every setting.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations {
    [Tags("Export")]
    [MiniHelp("Export table into a delimited text file (e.g. in CSV format).")]
    [DisplayName("Export into delimited text file")]
    [HelpTopic("exportdelimitedtext")]
    public class ExportDelimitedTextTransformation : TransformationBase {
        #region Construction

        /// <summary>
        /// Instantiates an empty transformation.
        /// </summary>
        public ExportDelimitedTextTransformation()
            : base(1, 1) {
            FileName = new TypifiedPath();
            // Starts as an empty string, so validation of a Custom separator reports it as missing
            // until it is set.
            CustomTextSeparator = string.Empty;
        }
        #endregion

        #region Properties
        public TypifiedPath FileName { get; set; }
        public TextSeparator Separator { get; set; }
        public string CustomTextSeparator { get; set; }
        public TextEncoding Encoding { get; set; }
        /// <summary>
        /// Nullable, and only meaningful together with TextEncoding.ANSI.
        /// </summary>
        public int? CodePage { get; set; }
        public WrapTextMode WrapTextMode { get; set; }
        public bool DontWriteColumnHeaders { get; set; }
        public bool PreserveFormatting { get; set; }
        #endregion

        #region Base class overrides
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            FileName.ValidateProperties(res, Constants.FileName, true, proj.Parameters);

            // A custom separator is required only when Separator is Custom; any other separator
            // ignores it.
            if (this.Separator == TextSeparator.Custom && string.IsNullOrEmpty(this.CustomTextSeparator))
                res.Add(@"Custom text separator has to be defined.");
        }

        public override string Description {
            get {
                if (!ArePropertiesValid) return null;

                return "Export into delimited text file " + FileName.ToString(true);
            }
        }

        public override bool CausesSideEffects { get { return true; } }

        public override void CollectParameterNames() {
            FileName.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data) {
            FileName.Read(data.Element(Constants.FileName));
            // Missing attributes fall back to Comma, ASCII and Auto.
            this.Separator = XmlUtil.GetXAttributeEnumValue<TextSeparator>(data, Constants.Separator, TextSeparator.Comma);
            this.Encoding = XmlUtil.GetXAttributeEnumValue<TextEncoding>(data, Constants.TextEncoding, TextEncoding.ASCII);
            this.WrapTextMode = XmlUtil.GetXAttributeEnumValue<WrapTextMode>(data, Constants.WrapTextMode, WrapTextMode.Auto);
            this.DontWriteColumnHeaders = XmlUtil.GetXAttributeBoolValue(data, Constants.DontWriteColumnHeaders, false);
            this.PreserveFormatting = XmlUtil.GetXAttributeBoolValue(data, Constants.PreserveFormatting, false);

            // For non-ANSI encodings CodePage is not read and keeps its current value, which is
            // null on a new instance.
            if (this.Encoding == TextEncoding.ANSI)
                this.CodePage = XmlUtil.GetXAttributeNullableIntValue(data, Constants.CodePage);

            // For other separators the custom text is not read and stays the empty string set by
            // the constructor.
            if (this.Separator == TextSeparator.Custom)
                this.CustomTextSeparator = XmlUtil.GetXAttributeValue(data, Constants.CustomTextSeparator, false);
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            el.Add(FileName.Save(Constants.FileName),
                new XAttribute(Constants.Separator, Separator),
                new XAttribute(Constants.TextEncoding, Encoding),
                new XAttribute(Constants.WrapTextMode, WrapTextMode),
                new XAttribute(Constants.DontWriteColumnHeaders, DontWriteColumnHeaders),
                new XAttribute(Constants.PreserveFormatting, PreserveFormatting));

            // Both conditions are needed, so a code page left over after switching away from ANSI
            // is not saved.
            if (CodePage.HasValue && Encoding == TextEncoding.ANSI)
                el.Add(new XAttribute(Constants.CodePage, CodePage.Value));

            // Written only for Custom, matching the condition in ReadOverride.
            if (Separator == TextSeparator.Custom)
                el.Add(new XAttribute(Constants.CustomTextSeparator, CustomTextSeparator));

            return el;
        }

        public override TransformationBase Clone() {
            var res = new ExportDelimitedTextTransformation {
                FileName = FileName.Clone(), Separator = Separator, Encoding = Encoding, WrapTextMode = WrapTextMode, DontWriteColumnHeaders = DontWriteColumnHeaders, PreserveFormatting = PreserveFormatting, CodePage = CodePage, CustomTextSeparator = this.CustomTextSeparator
            };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            step.Description.AddText("Export into delimited text file ");
            step.Description.AddFileName(FileName.ToString(false));

            var text = " as ";
            // NoSeparator is described as fixed-width columns; any other separator uses its enum
            // description in lower case, and Custom adds the custom text in parentheses.
            if (Separator == TextSeparator.NoSeparator)
                text += "fixed width columns";
            else text += "values separated by " + Util.GetEnumDescription(Separator).ToLower();

            if (Separator == TextSeparator.Custom)
                text += " " + Util.InParentheses(this.CustomTextSeparator);

            text += " with ";

            if (Encoding == TextEncoding.ANSI)
                text += "code page " + CodePage.ToString() + " (\"Ansi local system\") encoding";
            else text += Util.GetEnumDescription(Encoding);

            // Only WrapTextMode.Everything is mentioned; other modes add nothing to the sentence.
            if (WrapTextMode == WrapTextMode.Everything)
                text += ", wrapping all text fields in double quotes";

            if (DontWriteColumnHeaders)
                text += ", skipping header line with column names";

            if (PreserveFormatting)
                text += ", preserving formatting of numbers and dates";

            // The clauses build up in order, for example " as fixed width columns with <encoding>,
            // skipping header line with column names.", and are added in one AddText call.
            text += ".";
            step.Description.AddText(text);
        }

        #endregion
    }
}
