/*
 * Defines a workflow action that applies an XSLT stylesheet, held as text in XsltDocument, to an
 * XML input file and writes the result to an output file. Both paths are TypifiedPath values that
 * carry out their own validation, parameter collection and XML persistence, while the stylesheet
 * text is stored separately as a CDATA element. Parameter names referenced in either path and in
 * the stylesheet are gathered together.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Transformations
{
    [Morph.CSContracts.Attributes.MiniHelp("Transform an XML file using an XSLT stylesheet.")]
    [Morph.CSContracts.Attributes.HelpTopic("xslt")]
    [Morph.CSContracts.Attributes.ActionCategory("Workflow", "External")]
    [Morph.CSContracts.Attributes.DisplayName("XSLT transformation")]
    public class XsltTransformation : ActionBase
    {
        public XsltTransformation() : base(new int?(1), new int?(1))
        {
        }

        TypifiedPath inputFile = new TypifiedPath();
        public TypifiedPath InputFile
        {
            get
            {
                return inputFile;
            }
            set
            {
                inputFile = value;
            }
        }

        TypifiedPath outputFile = new TypifiedPath();
        public TypifiedPath OutputFile
        {
            get
            {
                return outputFile;
            }
            set
            {
                outputFile = value;
            }
        }

        /// <summary>
        /// Starts empty rather than null, matching the empty default used when reading and the
        /// skip-if-empty rule when saving.
        /// </summary>
        string xsltDocument = string.Empty;
        public string XsltDocument
        {
            get
            {
                return xsltDocument;
            }
            set
            {
                xsltDocument = value;
            }
        }

        protected override void ValidatePropertiesOverride(Project proj, Morph.CSContracts.Errors.ErrorCollection res)
        {
            // Only the two paths are validated; the stylesheet text is not checked here, so an
            // empty XsltDocument still passes this override.
            InputFile.ValidateProperties(res, "xml input file", true, proj.Parameters);
            OutputFile.ValidateProperties(res, "xml output file", true, proj.Parameters);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                    return "Transform_XML_document_with_XSLT_stylesheet";
                return null;
            }
        }

        public override bool CausesSideEffects
        {
            get
            {
                // A skipped action reports no side effects; otherwise one is always reported.
                return !IsSkipped;
            }
        }

        public override void CollectParameterNames()
        {
            InputFile.CollectParameterNames(RefParameterNames);
            OutputFile.CollectParameterNames(RefParameterNames);
            // The stylesheet text is scanned for parameter references, and those names go to the
            // CollectParameterNames overload alongside the names from both paths.
            CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNames(XsltDocument));
        }

        public override void ReadOverride(XElement data)
        {
            // These element names must match the ones written by Save.
            InputFile.Read(data.Element("input_file"));
            OutputFile.Read(data.Element("output_file"));
            XsltDocument = Morph.CSContracts.Util.XmlUtil.GetXElementValue(data, "xslt_document", string.Empty);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(InputFile.Save("input_file"), OutputFile.Save("output_file"));
            // Writes no element for an empty stylesheet; ReadOverride's empty-string default
            // restores it on load, so empty text round-trips.
            Morph.CSContracts.Util.XmlUtil.AddCDataElementIfNotEmpty(result, "xslt_document", XsltDocument);
            return result;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Transform_XML_file_");
            step.Description.AddFileName(InputFile.ToString(false));
            step.Description.AddText("_with_XSLT_stylesheet_generating_");
            step.Description.AddFileName(OutputFile.ToString(false));
            step.Description.AddText(".");
            h.it(XsltDocument, step, appendices, this.Table.Tab.Project.DocumentationQueryAppendixLineCount);
        }
    }
}
