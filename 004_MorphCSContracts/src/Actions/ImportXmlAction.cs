/*
 * Describes a step that loads columns from one or more XML files, chosen through an input-file
 * definition and a path, with options for DTD handling, decimal and thousand separators and value
 * typing. Either all columns are loaded or only those named in ColumnNames, and that choice
 * decides what validation, column collection, saving and documentation do. Settings are validated,
 * written to and read from XML, deep-copied with the file definition bound to the copy, and
 * rendered as documentation. Filter, DefaultExtension and SearchExtensions give the .xml patterns
 * for picking and searching files.
 */
namespace Morph.CSContracts.Actions
{
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The attributes file the step under Import/File, mark it as a data importer and tie it to the
    /// XML file system.
    /// </summary>
    [ActionCategory("Import", "File"), DisplayName("Import XML file"), HelpTopic("importxml"), MiniHelp("Import data from an XML file."), ActionCapability(ActionCapability.ImportData), System(new KnownSystem[] { KnownSystem.XmlFile }), LogicOwner(CodeOwners.BelriRo)]
    public class ImportXmlAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies, IActionWithDecimalSeparator
    {
        private InputFileDefinition inputFileDefinition;
        private TypifiedText path;
        // The standard System.Xml DTD-handling setting; ReadOverride falls back to Prohibit when
        // the attribute is missing.
        private System.Xml.DtdProcessing dtdProcessing;
        private Morph.CSContracts.DecimalSeparator decimalSeparator;
        private Morph.CSContracts.ThousandSeparator thousandSeparator;
        private XmlValueTypes valueTypes;
        // When true, ColumnNames is skipped by validation, column collection, saving and
        // documentation, and the description says "all".
        private bool loadAllColumns;
        // Initialized here so a new instance never has a null list; ReadOverride fills it only for
        // a subset load.
        private StringCollection columnNames = new StringCollection();

        // The three constructors differ only in how the input-file definition is seeded: empty,
        // with one file name, or with a folder and a set of file names. Each passes this step as
        // the definition's owner, uses a List-type path and starts with all columns selected.
        public ImportXmlAction() : base(1, 1)
        {
            this.path = new TypifiedText(TypifiedTextType.List);
            this.loadAllColumns = true;
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        public ImportXmlAction(string fileName) : base(1, 1)
        {
            this.path = new TypifiedText(TypifiedTextType.List);
            this.loadAllColumns = true;
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        public ImportXmlAction(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
        {
            this.path = new TypifiedText(TypifiedTextType.List);
            this.loadAllColumns = true;
            this.InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        public InputFileDefinition InputFileDefinition
        {
            get
            {
                return this.inputFileDefinition;
            }
            set
            {
                this.inputFileDefinition = value;
            }
        }

        public TypifiedText Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public System.Xml.DtdProcessing DtdProcessing
        {
            get
            {
                return this.dtdProcessing;
            }
            set
            {
                this.dtdProcessing = value;
            }
        }

        public Morph.CSContracts.DecimalSeparator DecimalSeparator
        {
            get
            {
                return this.decimalSeparator;
            }
            set
            {
                this.decimalSeparator = value;
            }
        }

        public Morph.CSContracts.ThousandSeparator ThousandSeparator
        {
            get
            {
                return this.thousandSeparator;
            }
            set
            {
                this.thousandSeparator = value;
            }
        }

        public XmlValueTypes ValueTypes
        {
            get
            {
                return this.valueTypes;
            }
            set
            {
                this.valueTypes = value;
            }
        }

        public bool LoadAllColumns
        {
            get
            {
                return this.loadAllColumns;
            }
            set
            {
                this.loadAllColumns = value;
            }
        }

        public StringCollection ColumnNames
        {
            get
            {
                return this.columnNames;
            }
            set
            {
                this.columnNames = value;
            }
        }

        protected override void ValidatePropertiesOverride(Morph.CSContracts.Errors.ErrorCollection res)
        {
            this.InputFileDefinition.ValidateProperties(res, this.Project, this.Module.Parameters, this.FirstInput);
            ValidationUtil.ValidateDecimalAndThousandSeparators(res, this.DecimalSeparator, this.ThousandSeparator);
            // The check runs only when a subset is requested and no column is named.
            if (!(this.LoadAllColumns || this.ColumnNames.Any<string>()))
            {
                // flag is set only when the files for the current mode are specified, so the
                // column error is raised only once files exist. MultipleSearch never raises it,
                // and an unknown mode throws.
                bool flag = false;
                switch (this.InputFileDefinition.Mode)
                {
                    case InputFileDefinitionMode.Single:
                        flag = !this.InputFileDefinition.IsEmpty;
                        break;

                    case InputFileDefinitionMode.MultipleSelect:
                        flag = !this.InputFileDefinition.IsEmptyMultiple;
                        break;

                    case InputFileDefinitionMode.ListOfFiles:
                        flag = !this.InputFileDefinition.IsEmptyListOfFiles;
                        break;

                    case InputFileDefinitionMode.MultipleSearch:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (flag)
                {
                    res.Add("You have chosen to load only a few columns but haven't specified which columns to load.");
                }
            }
        }

        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                {
                    return null;
                }
                // Example: with LoadAllColumns false and three names, str is the quantity phrase
                // built from Count 3 and "column", giving "Load <phrase> from <files>"; with
                // LoadAllColumns true it reads "Load all from <files>".
                string str = this.LoadAllColumns ? "all" : ContractsUtil.QuantityString(this.ColumnNames.Count, "column");
                return ("Load " + str + " from " + this.InputFileDefinition.ToString(true));
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // An invalid file definition gives an Import description with empty text and
                // false; otherwise the definition builds the description itself.
                if (!this.InputFileDefinition.ArePropertiesValid(this.Project, this.Module.Parameters, this.FirstInput))
                {
                    return new InputOutputDescription("Import", string.Empty, false);
                }
                return this.InputFileDefinition.ToInputOutputDescription("Import");
            }
        }

        // Reports the files this step reads as Inbound path dependencies, resolved with the
        // parameters passed in rather than the module's own.
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters) => 
            PathInfo.FromInputFileDefinition(this.InputFileDefinition, this.Project, parameters, this.FirstInput, DependencyKind.Inbound);

        public override void CollectColumnNames()
        {
            this.InputFileDefinition.CollectColumnNames(base.RefColumnNames);
            this.Path.CollectColumnNames(base.RefColumnNames);
            // Named columns count as references only for a subset load.
            if (!this.LoadAllColumns)
            {
                base.CollectColumnNames(this.ColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            this.InputFileDefinition.CollectParameterNames(base.RefParameterNames);
            this.Path.CollectParameterNames(base.RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element("FileLocg"));
            this.Path.Read(data.Element("Path"));
            // Missing attributes fall back to Prohibit, Point, Default and Auto, and a missing
            // LoadAllColumns reads as false.
            this.DtdProcessing = data.GetXAttributeEnumValue<System.Xml.DtdProcessing>("DtdProcessing", System.Xml.DtdProcessing.Prohibit);
            this.DecimalSeparator = data.GetXAttributeEnumValue<Morph.CSContracts.DecimalSeparator>("DecimalSeparator", Morph.CSContracts.DecimalSeparator.Point);
            this.ThousandSeparator = data.GetXAttributeEnumValue<Morph.CSContracts.ThousandSeparator>("ThousandSeparator", Morph.CSContracts.ThousandSeparator.Default);
            this.ValueTypes = data.GetXAttributeEnumValue<XmlValueTypes>("ValueTypes", XmlValueTypes.Auto);
            this.LoadAllColumns = data.GetXAttributeBoolValue("LoadAllColumns", false);
            // Columns are read only for a subset load that has a Columns element; otherwise
            // ColumnNames keeps what it already held.
            if (!this.LoadAllColumns && (data.Element("Columns") != null))
            {
                this.ColumnNames.Read(data.Element("Columns"));
            }
        }

        public override XElement Save(string name)
        {
            XElement element1 = base.Save(name);
            element1.Add(new object[] { this.InputFileDefinition.Save("FileLocg"), this.Path.Save("Path"), XmlUtil.CreateAttribute("DtdProcessing", this.DtdProcessing), XmlUtil.CreateAttribute("DecimalSeparator", this.DecimalSeparator), XmlUtil.CreateAttribute("ThousandSeparator", this.ThousandSeparator), XmlUtil.CreateAttribute("ValueTypes", this.ValueTypes), XmlUtil.CreateAttribute("LoadAllColumns", this.LoadAllColumns) });
            // Columns are written only for a subset load, the same condition ReadOverride checks
            // before reading them.
            if (!this.LoadAllColumns)
            {
                element1.Add(this.ColumnNames.Save("Columns"));
            }
            return element1;
        }

        public override ActionBase Clone()
        {
            ImportXmlAction action = base.Clone<ImportXmlAction>();
            // The file definition is cloned with the new action as its owner, so it refers to the
            // copy rather than to this step.
            action.InputFileDefinition = this.InputFileDefinition.Clone(action);
            action.Path = this.Path.Clone();
            action.DtdProcessing = this.DtdProcessing;
            action.DecimalSeparator = this.DecimalSeparator;
            action.ThousandSeparator = this.ThousandSeparator;
            action.ValueTypes = this.ValueTypes;
            action.LoadAllColumns = this.LoadAllColumns;
            // The column list is cloned so the copy's selection can change on its own.
            action.ColumnNames = this.ColumnNames.Clone();
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Example: in Single mode with all columns this reads "Load all columns from
            // address."; with two named columns over several files it becomes "Load <phrase>: from
            // addresses."
            step.Description.AddText(string.Format("Load {0} from address{1}.", this.LoadAllColumns ? "all columns" : (ContractsUtil.QuantityString(this.ColumnNames.Count, "column") + ":"), (this.InputFileDefinition.Mode == InputFileDefinitionMode.Single) ? "" : "es"), null);
            string paragraphText = "Then export them to an XML file";
            paragraphText = paragraphText + " using the value for attribute \"Id\" as import XPath and " + this.Path.ToString("", "Not specified", false, string.Empty);
            paragraphText = paragraphText + "; " + this.DtdProcessing.ToDisplayName();
            paragraphText = paragraphText + "; the decimal separator is " + EnumUtil.GetEnumDescription(this.DecimalSeparator).ToLower();
            paragraphText = paragraphText + "; " + this.ThousandSeparator.ToDisplayName(this.DecimalSeparator, false);
            // Only Auto and AllText add a clause; any other value goes straight to the closing
            // period.
            if (this.ValueTypes == XmlValueTypes.Auto)
            {
                paragraphText = paragraphText + "; the value types are detected automatically";
            }
            else if (this.ValueTypes == XmlValueTypes.AllText)
            {
                paragraphText = paragraphText + "; all columns are imported as texts";
            }
            paragraphText = paragraphText + ".";
            step.Description.AddText(paragraphText, null);
            // The file section follows the settings paragraph, and the bullet list of selected
            // columns comes after it.
            this.InputFileDefinition.GenerateDocumentation(step, "The following XML file is parsed:");
            if (!this.LoadAllColumns)
            {
                step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
            }
        }

        // Uses the "description|pattern" format of .NET file-dialog filters.
        public string Filter =>
            "XML files (*.xml)|*.xml";

        public string DefaultExtension =>
            ".xml";

        public string SearchExtensions =>
            "*.xml";
    }
}
