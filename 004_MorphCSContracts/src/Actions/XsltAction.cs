/*
 * Holds the settings for a step that applies an XSLT stylesheet to one XML file and writes the
 * result to another: the input and output paths, the stylesheet text and the XML writer options.
 * It validates both paths, reports the input as a read dependency and the output as a write
 * dependency, and collects parameter names from the paths and from the stylesheet text. The same
 * values are written to and read back from an XML element, copied by Clone, and turned into a
 * documentation sentence.
 */
using System.Xml;
using System.Xml.Linq;

using Morph.CSContracts.Database;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.DataServices.Expressions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XSLT transformation on a source XML file, outputting an XML file.
    /// </summary>
    [DisplayName("XSLT transformation"), HelpTopic("xslt"), MiniHelp("Transform an XML file using an XSLT stylesheet.")]
    [ActionCategory("Workflow", "External")]
    [ActionCapability(ActionCapability.XsltTransformation)]
    [System(KnownSystem.XmlFile)]
    public class XsltAction : ActionBase
        , IActionWithPathDependencies
    {
        /// <summary>
        /// Both paths start as empty TypifiedPath objects, so a new action can be validated, saved
        /// or cloned before any path is assigned.
        /// </summary>
        TypifiedPath _inputFile = new TypifiedPath();
        TypifiedPath _outputFile = new TypifiedPath();
        /// <summary>
        /// The stylesheet text is scanned for parameter names in CollectParameterNames, and Save
        /// stores it as a CDATA element only when it is not empty.
        /// </summary>
        string _xsltDocument = string.Empty;
        /// <summary>
        /// Only indentation starts enabled; ReadOverride overwrites all four writer options with
        /// its own fallbacks whenever an attribute is missing.
        /// </summary>
        bool _indent = true;
        bool _newLineOnAttributes;
        bool _omitXmlDeclaration;
        ConformanceLevel _conformance;

        public XsltAction()
            : base(1, 1)
        { }

        #region Properties
        public TypifiedPath InputFile
        {
            get { return _inputFile; }
            set { _inputFile = value; }
        }

        public TypifiedPath OutputFile
        {
            get { return _outputFile; }
            set { _outputFile = value; }
        }

        public string XsltDocument
        {
            get { return _xsltDocument; }
            set { _xsltDocument = value; }
        }

        public bool Indent
        {
            get { return _indent; }
            set { _indent = value; }
        }

        public bool NewLineOnAttributes
        {
            get { return _newLineOnAttributes; }
            set { _newLineOnAttributes = value; }
        }

        public bool OmitXmlDeclaration
        {
            get { return _omitXmlDeclaration; }
            set { _omitXmlDeclaration = value; }
        }

        public ConformanceLevel Conformance
        {
            get { return _conformance; }
            set { _conformance = value; }
        }

        #endregion

        /// <summary>
        /// Both paths are required and resolve against FirstInput as their default; only the input
        /// must already exist, because the output is the file this step writes.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            InputFile.ValidateProperties(res, "Input file", isRequired: true, 
                project: Project, parameters: Module.Parameters, defaultTypifiedPath: FirstInput, mustExist: true);

            OutputFile.ValidateProperties(res, "Output file", isRequired: true, 
                project: Project, parameters: Module.Parameters, defaultTypifiedPath: FirstInput, mustExist: false);
        }

        public override string Description
        {
            get
            {
                // Returns null rather than a description while any property is invalid.
                if (ArePropertiesValid)
                    return "Apply an Extensible Stylesheet Language node transformation.";
                else
                    return null;
            }
        }

        public override bool CausesSideEffects
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns exactly two entries, input first as a Read dependency and output second
        /// as a Write dependency, each resolved with the given parameters and FirstInput as the
        /// default path.
        /// </summary>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            var res = new[]
            {
                PathInfo.FromTypifiedPath(InputFile, Project, parameters, FirstInput, false, DependencyKind.Read),
                PathInfo.FromTypifiedPath(OutputFile, Project, parameters, FirstInput, false, DependencyKind.Write)
            };
            return res;
        }

        public override void CollectParameterNames()
        {
            InputFile.CollectParameterNames(RefParameterNames);
            OutputFile.CollectParameterNames(RefParameterNames);
            // Parameters can be referenced inside the stylesheet text itself, so FormulaModule
            // extracts those names as well as the names used in the two paths.
            CollectParameterNames(FormulaModule.CollectParamNames(XsltDocument));
        }

        public override void CollectColumnNames()
        {
            InputFile.CollectColumnNames(RefColumnNames);
            OutputFile.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Each missing element or attribute takes the fallback given here; a missing Xslt element
        /// gives empty text, which matches Save leaving that element out when the text is empty.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            InputFile.Read(data.Element("InputFile"));
            OutputFile.Read(data.Element("OutputFile"));
            XsltDocument = XmlUtil.GetXElementValue(data, "Xslt", string.Empty);
            Indent = XmlUtil.GetXAttributeBoolValue(data, "Indent", true);
            NewLineOnAttributes = XmlUtil.GetXAttributeBoolValue(data, "NewLineOnAttributes", true);
            OmitXmlDeclaration = XmlUtil.GetXAttributeBoolValue(data, "OmitXmlDeclaration", false);
            Conformance = XmlUtil.GetXAttributeEnumValue(data, "Conformance", ConformanceLevel.Document);
        }

        public override XElement Save(string name)
        {
            // base.Save writes the shared action data first; the element and attribute names added
            // after it must stay identical to the ones ReadOverride looks up.
            var res = base.Save(name);
            res.Add(InputFile.Save("InputFile"), OutputFile.Save("OutputFile"));
            XmlUtil.AddCDataElementIfNotEmpty(res, "Xslt", XsltDocument);
            res.Add(
                XmlUtil.CreateAttribute("Indent", Indent),
                XmlUtil.CreateAttribute("NewLineOnAttributes", NewLineOnAttributes),
                XmlUtil.CreateAttribute("OmitXmlDeclaration", OmitXmlDeclaration),
                XmlUtil.CreateAttribute("Conformance", Conformance)
                );

            return res;
        }

        public override ActionBase Clone()
        {
            // Each path gets its own copy through TypifiedPath.Clone, while the string, booleans
            // and enum are assigned directly.
            var action = base.Clone<XsltAction>();
            action.InputFile = InputFile.Clone();
            action.OutputFile = OutputFile.Clone();
            action.XsltDocument = XsltDocument;
            action.Indent = Indent;
            action.NewLineOnAttributes = NewLineOnAttributes;
            action.OmitXmlDeclaration = OmitXmlDeclaration;
            action.Conformance = Conformance;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Builds one sentence in pieces; with only Indent set it reads "Transform the source
            // file, <input> into the file <output> with dynamic stylesheet, indenting the output
            // XML elements, generating with <conformance> conformance."
            step.Description.AddText("Transform the source file, ", null);
            InputFile.AddToDocumentation(step.Description, DocumentationFormat.CodeSpan, string.Empty);

            step.Description.AddText(" into the file", null);
            OutputFile.AddFileToDocumentation(step.Description, DocumentationFormat.CodeSpan);

            step.Description.AddText(" with dynamic stylesheet", null);

            if (Indent)
            {
                step.Description.AddText(", indenting the output XML elements", null);
            }
            if (NewLineOnAttributes)
            {
                step.Description.AddText(", placing attributes on new lines", null);
            }
            if (OmitXmlDeclaration)
            {
                step.Description.AddText(", omitting the XML declaration", null);
            }

            step.Description.AddText(", generating with " + EnumUtil.GetEnumDescription(Conformance) + " conformance.", null);

            // Passes the stylesheet text with the project's appendix threshold so
            // GenerateDocSection can place it in the step or in the appendices.
            GenerateDocSection(XsltDocument, step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
        }
    }
}
