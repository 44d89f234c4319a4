/*
 * Describes a step that imports SPSS/PSPP .sav data from a single file or from several files in
 * one folder, handing nearly all file handling to an InputFileDefinition that the action owns.
 * Validation, column and parameter collection, path dependencies, persistence and documentation
 * each forward to that definition. UseValueLabels is the only setting the action keeps itself.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Import SPSS file.
    /// </summary>
    [DisplayName("Import SPSS file")]
    [HelpTopic("importspss")]
    [MiniHelp("Import a SPSS/PSPP file (.sav).")]
    [ActionCategory("Import", "File")]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.Spss)]
    public class ImportSpssAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        /// <summary>
        /// Each constructor creates this with the action passed in as owner.
        /// </summary>
        private InputFileDefinition _ifd;
        private bool _useValueLabels;


        public ImportSpssAction() : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this);
        }

        public ImportSpssAction(string fileName) : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        /// <summary>
        /// Multi-file form: one folder path plus the names of the files in it.
        /// </summary>
        public ImportSpssAction(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }


        public InputFileDefinition InputFileDefinition
        {
            get { return _ifd; }
            set { _ifd = value; }
        }

        /// <summary>
        /// Defaults to false when missing from saved data; in this class it only adds a note to the
        /// documentation and is saved as an attribute.
        /// </summary>
        public bool UseValueLabels
        {
            get { return _useValueLabels; }
            set { _useValueLabels = value; }
        }



        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
        }


        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                    return Strings.Key_96535380 + this.InputFileDefinition.ToString(true);
                return null;
            }
        }


        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // An invalid definition yields an empty, not-valid description, and
                // ToInputOutputDescription is not called.
                if (!InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
                {
                    return new InputOutputDescription(Strings.Key_96537252, string.Empty, false);
                }
                else
                {
                    return InputFileDefinition.ToInputOutputDescription(Strings.Key_96537252);
                }
            }
        }


        /// <summary>
        /// Reports the input file paths as Inbound dependencies, resolved with the parameters
        /// passed in rather than the module's own.
        /// </summary>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            return PathInfo.FromInputFileDefinition(this.InputFileDefinition, this.Project, parameters, this.FirstInput, DependencyKind.Inbound);
        }


        public override void CollectColumnNames()
        {
            InputFileDefinition.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            InputFileDefinition.CollectParameterNames(RefParameterNames);
        }


        public override void ReadOverride(XElement data)
        {
            InputFileDefinition.Read(data.Element(Strings.Key_96247012));
            UseValueLabels = data.GetXAttributeBoolValue(Strings.Key_96536480, false);
        }

        public override XElement Save(string name)
        {
            XElement x = base.Save(name);
            x.Add(InputFileDefinition.Save(Strings.Key_96247012));
            x.Add(XmlUtil.CreateAttribute(Strings.Key_96536480, UseValueLabels));
            return x;
        }

        /// <summary>
        /// The definition is cloned with the new action passed as its owner instead of this one.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportSpssAction x = Clone<ImportSpssAction>();
            x.InputFileDefinition = this.InputFileDefinition.Clone(x);
            x.UseValueLabels = UseValueLabels;
            return x;
        }

        /// <summary>
        /// Picks the single-file or multi-file label from InputFileDefinition.Mode, lets the
        /// definition document its files, then adds a note when value labels are on.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(string.Format(Strings.Key_96537026, InputFileDefinition.Mode == InputFileDefinitionMode.Single ? Strings.Key_96537252 : Strings.Key_96535382), null);
            InputFileDefinition.GenerateDocumentation(step, Strings.Key_96491163);
            if (UseValueLabels)
            {
                step.AddParagraph(Strings.Key_96536816);
            }
        }


        #region IActionWithInputFile Members

        /// <summary>
        /// These three fixed strings are what the input file interface exposes for choosing and
        /// searching files.
        /// </summary>
        public string Filter
        {
            get
            {
                return Strings.Key_96537261;
            }
        }

        public string DefaultExtension
        {
            get { return Strings.Key_96537262; }
        }

        public string SearchExtensions
        {
            get
            {
                return Strings.Key_96537263; 
            }
        }


        #endregion
    }
}
