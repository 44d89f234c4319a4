/*
 * Wraps a remote Qlik Sense command as a workflow action that holds a server connection definition
 * and two command objects, one to run a task and one to reload an app. The CommandType setter
 * switches Command between the two. Validation, description, reading, saving and documentation all
 * act on whichever command is selected. Reading sets the type before reading the command element,
 * and cloning copies the type last, so Command points at a command object owned by the same
 * instance.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions;

[ActionCategory("Workflow", new[] { "App/Cloud" })]
[DisplayName("Qlik Sense command"), HelpTopic("qliksensecommand"), MiniHelp("Execute a Qlik Sense command remotely.")]
public class QlikSenseCommandAction : ActionBase, IActionWithDataConnector<QlikServerDataConnector>, IActionWithCommands {
	// Both command objects are created up front and kept for the action's lifetime; setting the
	// type to RunTask afterwards makes the run-task command the default selection.
	public QlikSenseCommandAction() : base(1, 1) {
		CommandRunTask = new QlikSenseCommandRunTask(this);
		CommandReloadApp = new QlikSenseCommandReloadApp(this);
		CommandType = QlikSenseCommandType.RunTask;
	}

	public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

	public void SetDataConnectorReference(string name, bool isShared) {
		DataConnectorDefinition.SetReference(name, isShared);
	}

	public QlikSenseCommandBase Command { get; set; }

	public QlikSenseCommandRunTask CommandRunTask { get; private set; }

	public QlikSenseCommandReloadApp CommandReloadApp { get; private set; }

	public DependencyKind DependencyKind { get => DependencyKind.Command; }

	protected override void ValidatePropertiesOverride(ErrorCollection res) {
		DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Connection to Qlik Sense Server");
		Command.ValidateProperties(res, Module.Parameters);
	}

	public override string Description {
		get {
			// Returns null while any property is invalid, so the selected command is asked to
			// describe itself only after validation passes.
			if(!ArePropertiesValid)
				return null;
			return Command.GetDescription();
		}
	}

	public override bool CausesSideEffects { get { return true; } }

	public override void CollectParameterNames() {
		DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
	}

	public override void ReadOverride(XElement data) {
		DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
		// The type is read first, defaulting to RunTask when the attribute is missing, so the next
		// line reads the command element into the command that this type selects.
		CommandType = XmlUtil.GetXAttributeEnumValue(data, nameof(CommandType), QlikSenseCommandType.RunTask);
		Command.Read(data.Element(nameof(Command)));
	}

	public override XElement Save(string name) {
		XElement res = base.Save(name);
		res.Add(
			DataConnectorDefinition.Save("DataConnectorDefinition"),
			XmlUtil.CreateAttribute(nameof(CommandType), CommandType),
			Command.Save(nameof(Command)));
		return res;
	}

	public override ActionBase Clone() {
		QlikSenseCommandAction res = base.Clone<QlikSenseCommandAction>();
		res.DataConnectorDefinition = DataConnectorDefinition.Clone();
		res.CommandRunTask = (QlikSenseCommandRunTask)CommandRunTask.Clone(res);
		res.CommandReloadApp = (QlikSenseCommandReloadApp)CommandReloadApp.Clone(res);
		// Assigned after both command clones, so the setter points the clone's Command at its own
		// copies and not at this instance's command objects.
		res.CommandType = CommandType;
		return res;
	}

	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
		DataConnectorDefinition.GenerateDocumentation<QlikServerDataConnector>(step.Description, Project, sharedDataConnectors,
			Module.Parameters, "Qlik", "Qlik Sense#Server");

		Command.GenerateDocumentation(step);
	}

	public QlikSenseCommandType CommandType {
		get => commType;
		// Only RunTask and ReloadApp switch Command; any other value is stored but leaves Command
		// on the previously selected object.
		set {
			commType = value;
			if(commType == QlikSenseCommandType.RunTask)
				Command = CommandRunTask;
			else if(commType == QlikSenseCommandType.ReloadApp)
				Command = CommandReloadApp;
		}
	}
	QlikSenseCommandType commType;

	public void SetCommand(Type commandType) {
		CommandType = GetCommandType(commandType);
	}

	public string GetCommandDisplayName(Type commandType) {
		return EnumUtil.GetEnumDescription(GetCommandType(commandType));
	}

	// Compares exact types, so any class other than these two, including a subclass of either,
	// throws ArgumentException.
	public static QlikSenseCommandType GetCommandType(Type commandType) {
		if(commandType == typeof(QlikSenseCommandRunTask))
			return QlikSenseCommandType.RunTask;
		if(commandType == typeof(QlikSenseCommandReloadApp))
			return QlikSenseCommandType.ReloadApp;
		throw new ArgumentException("QlikSenseCommandAction supports RunTask and ReloadApp commands only.");
	}
}
