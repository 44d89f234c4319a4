/*
 * Configures a workflow action that generates HTML documentation for a project file, writing it
 * either to a default location or to an explicit output path. It marks itself as causing side
 * effects. Through IActionWithPathDependencies it lists the project file as a read dependency and,
 * when used, the custom output file as a write dependency. The output path takes part in
 * validation, name collection, reading, saving and path dependencies only while
 * UseDefaultOutputFileName is false, although Clone copies it either way.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Generate documentation
    /// </summary>
    [DisplayName("Generate documentation")]
    [HelpTopic("generatedocumentation")]
    [MiniHelp("Generate HTML documentation for an TordaNix project.")]
    [ActionCategory("Workflow", "External")]
    [ActionCapabilityAttribute(ActionCapability.GenerateProjectDocumentation)]
    public class GenerateDocumentationAction : ActionBase, IActionWithPathDependencies
    {
        private TypifiedPath _projectFileName = new TypifiedPath();
        private bool _useDefaultOutputFileName = true;
        private TypifiedPath _outputFileName = new TypifiedPath();

        public GenerateDocumentationAction()
            : base(1, 1)
        {
        }

        public TypifiedPath ProjectFileName
        {
            get { return _projectFileName; }
            set { _projectFileName = value; }
        }

        /// <summary>
        /// This kind applies to the action as a whole, while CollectPathDependencies tags each path
        /// separately as Read or Write.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Outbound; }
        }

        /// <summary>
        /// If true, use default output file name.
        /// </summary>
        public bool UseDefaultOutputFileName
        {
            get { return _useDefaultOutputFileName; }
            set { _useDefaultOutputFileName = value; }
        }

        /// <summary>
        /// Output file name
        /// </summary>
        public TypifiedPath OutputFileName
        {
            get { return _outputFileName; }
            set { _outputFileName = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ProjectFileName.ValidateProperties(res, "Project File Name", false, Project, Module.Parameters, FirstInput);
            if (!UseDefaultOutputFileName)
            {
                // A custom output path is validated only when it will be used, so a leftover
                // invalid value is ignored while the default is on.
                OutputFileName.ValidateProperties(res, "Output File Name", false, Project, Module.Parameters, FirstInput);
            }
        }

        public override bool CausesSideEffects => true;

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // The project file is always the first entry. With the default output the array has
            // one item; otherwise it has two, and the second is marked Write.
            var ret = new List<PathInfo> { PathInfo.FromTypifiedPath(ProjectFileName, Project, parameters, FirstInput, false, DependencyKind.Read) };
            if (!UseDefaultOutputFileName)
            {
                ret.Add(PathInfo.FromTypifiedPath(OutputFileName, Project, parameters, FirstInput, false, DependencyKind.Write));
            }
            return ret.ToArray();
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // This returns null when validation fails, so callers get text only for a
                    // valid action.
                    return "Generate project documentation for " + ProjectFileName.Value;
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            ProjectFileName.CollectColumnNames(RefColumnNames);
            if (!UseDefaultOutputFileName)
            {
                OutputFileName.CollectColumnNames(RefColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            ProjectFileName.CollectParameterNames(RefParameterNames);
            if (!UseDefaultOutputFileName)
            {
                OutputFileName.CollectParameterNames(RefParameterNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            ProjectFileName.Read(data.Element("ProjectFileName"));
            // OutputFileName is read only when the flag is off, the same condition under which
            // Save writes it, so the two stay in step.
            UseDefaultOutputFileName = XmlUtil.GetXAttributeBoolValue(data, "DefaultOutputFileName", true);
            if (!UseDefaultOutputFileName)
            {
                OutputFileName.Read(data.Element("OutputFileName"));
            }
        }

        public override XElement Save(string name)
        {
            var ret = base.Save(name);
            ret.Add(ProjectFileName.Save("ProjectFileName"),
               XmlUtil.CreateAttribute("DefaultOutputFileName", UseDefaultOutputFileName));
            if (!UseDefaultOutputFileName)
            {
                ret.Add(OutputFileName.Save("OutputFileName"));
            }
            return ret;
        }

        public override ActionBase Clone()
        {
            var ret = Clone<GenerateDocumentationAction>();
            ret.ProjectFileName = ProjectFileName.Clone();
            ret.UseDefaultOutputFileName = UseDefaultOutputFileName;
            // The output path is cloned even while the default is in use, so the copy keeps the
            // hidden custom path if the flag is switched off later.
            ret.OutputFileName = OutputFileName.Clone();
            return ret;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            var txt = "Generate documentation for the specified project";
            // A parameter-typed path is written inline in the sentence together with its closing
            // period; other paths are added through AddToDocumentation and followed by a separate
            // period.
            if (ProjectFileName.Type == TypifiedPathType.Parameter)
            {
                txt += " specified in the parameter " + ProjectFileName.ToString(false, "bold") + ".";
                step.Description.AddText(txt);
            }
            else
            {
                step.Description.AddText(txt);
                ProjectFileName.AddToDocumentation(step.Description, "bold");
                step.Description.AddText(".");
            }
            // The default case produces a fixed sentence; otherwise a new paragraph names the
            // chosen output file.
            if (UseDefaultOutputFileName)
            {
                step.AddParagraph("The output HTML file will be generated in the folder with the project.");
            }
            else
            {
                var para = step.AddParagraph("Save the output documentation file as ");
                OutputFileName.AddToDocumentation(para, "bold");
                para.AddText(".");
            }
        }
    }
}
