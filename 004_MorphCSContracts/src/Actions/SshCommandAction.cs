/*
 * Configures a workflow step that connects through an SSH data connector and runs the text in
 * Commands on the remote machine. UseCalculatedCommands decides whether Commands is a calculated
 * expression or a script file name. That choice affects column collection and how the
 * documentation presents it. Validation, XML persistence and cloning cover the connector plus the
 * four settings. The step always reports side effects and a command dependency.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataServices.Expressions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions;

[DisplayName("SSH command")]
[HelpTopic("sshcommand")]
[MiniHelp("Connect to a remote computer using SSH and execute one or more commands.")]
[ActionCategory("Workflow", new[] { "External" })]
[ActionCapability(ActionCapability.ExecuteCommandOrScript)]
[SystemAttribute(SystemAttributeMode.Exclude, new[] { KnownSystem.Sftp, KnownSystem.Scp })]
[UnavailableInFreeVersion]
public partial class SshCommandAction : ActionBase, IActionWithDataConnector<SshDataConnector>
{
    #region Constructor

    public SshCommandAction()
        : base(1, 1)
    {
    }
    #endregion

    #region Public Properties

    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
    public DataConnectorDefinition DataConnectorDefinition { get { return _dataConnectorDefinition; } set { _dataConnectorDefinition = value; } }

    public void SetDataConnectorReference(string name, bool isShared)
    {
        this.DataConnectorDefinition.SetReference(name, isShared);
    }

    // Always a command dependency, whatever the settings.
    public DependencyKind DependencyKind { get { return DependencyKind.Command; } }

    // When true, Commands holds a calculated expression. When false, the documentation treats
    // Commands as a script file name.
    private bool _useCalculatedCommands; public bool UseCalculatedCommands { get { return _useCalculatedCommands; } set { _useCalculatedCommands = value; } }

    private string _commands = string.Empty; public string Commands { get { return _commands; } set { _commands = value; } }

    // Defaults to true. Read also falls back to true when the attribute is absent, so a definition
    // saved without it still halts.
    private bool _haltIfExitCodeIsNotZero = true; public bool HaltIfExitCodeIsNotZero { get { return _haltIfExitCodeIsNotZero; } set { _haltIfExitCodeIsNotZero = value; } }

    private bool _captureOutput; public bool CaptureOutput { get { return _captureOutput; } set { _captureOutput = value; } }
    #endregion

    #region Properties Validation

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connector");
        // Commands is required in both modes. The error is reported under the XML node name.
        ValidationUtil.ValidateRequiredStringProperty(res, this.Commands, CommandsXmlNode);
    }

    public override string Description { get { return this.ArePropertiesValid ? @"Executing commands on """ + this.DataConnectorDefinition.Description + @"""." : null; } }

    public override bool CausesSideEffects { get { return true; } }
    #endregion

    #region Referenced Elements Collection
    public override void CollectParameterNames()
    {
        this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
        // Parameter names are scanned from Commands in both modes, unlike column names below.
        this.CollectParameterNames(FormulaModule.CollectParamNames(this.Commands));
    }

    public override void CollectColumnNames()
    {
        // Field references are only collected when Commands is an expression. A script file name
        // is not scanned for columns.
        if (this.UseCalculatedCommands)
            this.CollectColumnNames(FormulaModule.CollectFieldNames(this.Commands));
    }
    #endregion

    #region Read / Save / Clone

    public override void ReadOverride(XElement data)
    {
        this.DataConnectorDefinition.Read(XmlUtil.GetXElement(data, DataConnectorDefinition.DataConnectorProperty));
        this.UseCalculatedCommands = XmlUtil.GetXAttributeBoolValue(data, UseCalculatedCommandsAttribute);
        // A missing element becomes an empty string. This matches Save, which writes the CDATA
        // element only when Commands is not empty.
        this.Commands = XmlUtil.GetXElementValue(data, CommandsXmlNode, string.Empty);
        // Default true here mirrors the field initializer.
        this.HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, HaltIfExitCodeNotZeroAttribute, true);
        this.CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, CaptureOutputAttribute);
    }

    public override XElement Save(string name)
    {
        var data = base.Save(name);
        data.Add(this.DataConnectorDefinition.Save(DataConnectorDefinition.DataConnectorProperty));
        data.Add(XmlUtil.CreateAttribute(UseCalculatedCommandsAttribute, this.UseCalculatedCommands));
        // Commands goes into a CDATA element, not an attribute, and is omitted when empty.
        XmlUtil.AddCDataElementIfNotEmpty(data, CommandsXmlNode, this.Commands);
        data.Add(XmlUtil.CreateAttribute(HaltIfExitCodeNotZeroAttribute, this.HaltIfExitCodeIsNotZero));
        data.Add(XmlUtil.CreateAttribute(CaptureOutputAttribute, this.CaptureOutput));
        return data;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<SshCommandAction>();
        clone.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
        clone.UseCalculatedCommands = this.UseCalculatedCommands;
        clone.Commands = this.Commands;
        clone.HaltIfExitCodeIsNotZero = this.HaltIfExitCodeIsNotZero;
        clone.CaptureOutput = this.CaptureOutput;
        return clone;
    }

    #endregion

    #region Documentation
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        // The connector section heading names the mode, for example "Connection via script file".
        var commandsType = this.UseCalculatedCommands ? "calculated expression" : "script file";
        this.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "Data connector", "Connection via " + commandsType);
        if (this.UseCalculatedCommands)
            step.AddParagraph(new ExpressionText(this.Commands));
        else
            step.Description.AddFileName(this.Commands);

        // Example: with both flags on, the paragraph is "Additional information: Default, Capture
        // Output.". With only capture on it is "Additional information: Capture Output.". With
        // both off, no paragraph is added.
        if (this.HaltIfExitCodeIsNotZero || this.CaptureOutput)
        {
            var paragraph = "Additional information: ";
            if (this.HaltIfExitCodeIsNotZero)
                paragraph += "Default";
            if (this.HaltIfExitCodeIsNotZero && this.CaptureOutput)
                paragraph += ", ";
            if (this.CaptureOutput)
                paragraph += "Capture Output";
            paragraph += ".";
            step.AddParagraph(paragraph);
        }
    }
    #endregion
}
