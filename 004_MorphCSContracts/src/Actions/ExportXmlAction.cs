using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Defines an export action that outputs source to an XML file.
  /// </summary>
  [DisplayName("Export to XML")]
  [HelpTopic("exportxml")]
  [MiniHelp("Export to XML file.")]
  [ActionCategory("Export", "File")]
  [ActionCapability(ActionCapability.ExportData)]
  [SystemAttribute(KnownSystem.XmlFile)]
  [LogicOwner(CodeOwners.Caltavel_Wellazo)]
  public partial class ExportXmlAction : ActionBase, IActionWithPathDependencies {
    private TypifiedPath _fileName = new TypifiedPath();
    /// <summary>
    /// ReadOverride uses RowBased when the Layout attribute is missing.
    /// </summary>
    private ExportXmlFileLayout _fileLayout;
    /// <summary>
    /// ReadOverride uses Fail when the ProhibitedCharacterOption attribute is missing.
    /// </summary>
    private ExportXmlProhibitedCharacterOption _prohibitedCharacterOption;
    private bool _indentElements;
    private bool _omitXmlDeclaration;
    private FileExistsOptionWithRename _fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

    /// <summary>
    /// Initializes a new action instance.
    /// </summary>
    public ExportXmlAction()
      : base(1, 1) {
    }

    /// <summary>
    /// Gets or sets the destination file path.
    /// </summary>
    public TypifiedPath FileName {
      get { return _fileName; }
      set { _fileName = value; }
    }

    /// <summary>
    /// Gets or sets the layout of the XML file.
    /// </summary>
    public ExportXmlFileLayout FileLayout {
      get { return _fileLayout; }
      set { _fileLayout = value; }
    }

    /// <summary>
    /// Gets or sets behavior for case when an element name contains a character that is not allowed in XML names.
    /// </summary>
    public ExportXmlProhibitedCharacterOption ProhibitedCharacterOption {
      get { return _prohibitedCharacterOption; }
      set { _prohibitedCharacterOption = value; }
    }

    /// <summary>
    /// Gets or sets a flag indicating whether to indent child elements.
    /// </summary>
    public bool IndentElements {
      get { return _indentElements; }
      set { _indentElements = value; }
    }

    /// <summary>
    /// Gets or sets a flag indicating whether to omit writing an XML declaration.
    /// </summary>
    public bool OmitXmlDeclaration {
      get { return _omitXmlDeclaration; }
      set { _omitXmlDeclaration = value; }
    }

    /// <summary>
    /// Gets or sets the behavior when the data destination already exists.
    /// </summary>
    public FileExistsOptionWithRename FileExistsOption {
      get { return _fileExistsOption; }
      set { _fileExistsOption = value; }
    }

    /// <summary>
    /// Checks whether the action's properties are valid and appends all detected errors to the specified collection.
    /// </summary>
    /// <param name="res">A collection of validation error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // Only the file path is validated; the layout, character option and flags accept any value.
      FileName.ValidateProperties(res, StringResources.FileName, true, Project, Module.Parameters, FirstInput, true);
    }

    /// <summary>
    /// Returns a human-readable action description.
    /// </summary>
    public override string Description {
      get {
        if (ArePropertiesValid) {
          return String.Format(StringResources.ExportXmlAction, FileName.ToString(true, null));
        } else {
          return null;
        }
      }
    }

    /// <summary>
    /// Gets a description of the action's input/output.
    /// </summary>
    public override InputOutputDescription InputOutputDescription {
      get {
        if (!FileName.ArePropertiesValid(true, Project, Module.Parameters, FirstInput, false)) {
          return new InputOutputDescription(StringResources.File, string.Empty, false);
        } else {
          return FileName.ToInputOutputDescription(StringResources.File);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether ability to perfrom the action depends on execution of preceding actions.
    /// </summary>
    public override bool CausesSideEffects {
      get { return true; }
    }

    /// <summary>
    /// Collects paths referenced by the action.
    /// </summary>
    /// <param name="parameters">A collection of project parameter objects.</param>
    /// <returns>A collection of paths.</returns>
    public PathInfo[] CollectPathDependencies(ParameterCollection parameters) {
      // The action always writes exactly one file, so it always reports exactly one outbound path.
      return new PathInfo[] {
        PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, false, DependencyKind.Outbound)
      };
    }

    /// <summary>
    /// Collects column names references.
    /// </summary>
    public override void CollectColumnNames() {
      // The file path is the only setting that can reference input columns.
      FileName.CollectColumnNames(RefColumnNames);
    }

    /// <summary>
    /// Collects parameterization property values.
    /// </summary>
    public override void CollectParameterNames() {
      FileName.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Deserializes the action from a serialized representation.
    /// </summary>
    /// <param name="data">A serialized representation of the action.</param>
    public override void ReadOverride(XElement data) {
      FileName.Read(data.Element("File_name"));
      // Missing attributes fall back to RowBased, Fail, false, false and HaltProjectExecution,
      // matching a freshly constructed action except that the enum fields there start at their
      // default values.
      FileLayout = XmlUtil.GetXAttributeEnumValue<ExportXmlFileLayout>(data, "Layout", ExportXmlFileLayout.RowBased);
      ProhibitedCharacterOption = XmlUtil.GetXAttributeEnumValue<ExportXmlProhibitedCharacterOption>(data, "ProhibitedCharacterOption", ExportXmlProhibitedCharacterOption.Fail);
      IndentElements = XmlUtil.GetXAttributeBoolValue(data, "IndentElements", false);
      OmitXmlDeclaration = XmlUtil.GetXAttributeBoolValue(data, "OmitXmlDeclaration", false);
      FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.HaltProjectExecution);
    }

    /// <summary>
    /// Serializes the action.
    /// </summary>
    /// <param name="name">Node name.</param>
    /// <returns>A serialized representation of the action.</returns>
    public override XElement Save(string name) {
      XElement data = base.Save(name);
      // Every setting is always written, so ReadOverride restores all of them without relying on
      // defaults.
      data.Add(
        FileName.Save("File_name"),
        XmlUtil.CreateAttribute("Layout", FileLayout),
        XmlUtil.CreateAttribute("ProhibitedCharacterOption", ProhibitedCharacterOption),
        XmlUtil.CreateAttribute("IndentElements", IndentElements),
        XmlUtil.CreateAttribute("OmitXmlDeclaration", OmitXmlDeclaration),
        XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption)
      );
      return data;
    }

    /// <summary>
    /// Converts the action to a deep copy.
    /// </summary>
    /// <returns>A cloned action object.</returns>
    public override ActionBase Clone() {
      // FileName is the only reference-typed member and is cloned; the rest are copied by value.
      ExportXmlAction res = Clone<ExportXmlAction>();
      res.FileName = FileName.Clone();
      res.FileLayout = FileLayout;
      res.ProhibitedCharacterOption = ProhibitedCharacterOption;
      res.IndentElements = IndentElements;
      res.OmitXmlDeclaration = OmitXmlDeclaration;
      res.FileExistsOption = FileExistsOption;
      return res;
    }

    /// <summary>
    /// Generates action documentation.
    /// </summary>
    /// <param name="step">A governing step.</param>
    /// <param name="appendices">Documentation appendices (supporting topics).</param>
    /// <param name="sharedDataConnectors">A collection of shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors) {
      step.Description.AddText("Export source to XML file ", null);
      FileName.AddToDocumentation(step.Description, null, null);
      step.Description.AddText(".", null);

      // Enum descriptions are lowercased so they read as part of the sentence.
      string nextSentences = " Layout: " + EnumUtil.GetEnumDescription(FileLayout).ToLower() + ".";
      nextSentences += " For elements with prohibited names: " + EnumUtil.GetEnumDescription(ProhibitedCharacterOption).ToLower() + ".";
      if (IndentElements) {
        nextSentences += " Elements are indented.";
      } else {
        nextSentences += " Elements are NOT indented.";
      }
      // The declaration is mentioned only when it is omitted; writing it is the default.
      if (OmitXmlDeclaration) {
        nextSentences += " The XML declaration is omitted.";
      }
      step.Description.AddText(nextSentences, null);

      // The file-exists behaviour is documented last, after the layout and formatting options.
      step.Description.AddFileExistsOption(FileExistsOption);
    }
  }
}
