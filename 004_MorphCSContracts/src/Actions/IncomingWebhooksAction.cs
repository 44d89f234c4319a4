/*
 * Provides a workflow action that receives webhook requests through a webhook endpoint data
 * connector, handing mode-specific behaviour to one of two command objects. Both commands are
 * built once in the constructor and kept for the action's lifetime. The CommandType setter decides
 * which of them Command refers to, and validation, saving, documentation, side-effect reporting
 * and name collection then go through that selected command. Read and Clone both depend on setting
 * CommandType at the right moment so that Command refers to the correct object.
 */
namespace Morph.CSContracts.Actions;

using System;

using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

using Attributes;
using Capabilities;

[DisplayName("Incoming webhooks")]
[HelpTopic("incomingwebhooks")]
[MiniHelp("Receive incoming webhook requests from TordaNix Gateway.")]
[ActionCategory("Import", "API")]
[SystemAttribute(KnownSystem.WebApi, KnownSystem.TordaNixServer)]
public class IncomingWebhooksAction : ActionBase, IActionWithDataConnector<WebhookEndpointDataConnector>, IActionWithCommands
{
	/// <summary>
	/// Initialised here so the connector definition is never null, even before Read or the property
	/// setter runs.
	/// </summary>
	private DataConnectorDefinition dataConnectorDefinition = new();
	private IncomingWebhooksCommandType commandType;
	private IncomingWebhooksCommandBase command;
	private IncomingWebhooksCommandReceive commandReceive;
	private IncomingWebhooksCommandConfirm commandConfirm;

	public IncomingWebhooksAction() :
		base(1, 1)
	{
		// Both commands must exist before CommandType is assigned, because the setter copies one
		// of them into Command; reversing the order would leave Command null.
		CommandReceive = new IncomingWebhooksCommandReceive(this);
		CommandConfirm = new IncomingWebhooksCommandConfirm(this);

		CommandType = IncomingWebhooksCommandType.Receive;
		IsEdited = true;
	}

	/// <summary>
	/// Type and properties of the data connector.
	/// </summary>
	public DataConnectorDefinition DataConnectorDefinition
	{
		get
		{
			return this.dataConnectorDefinition;
		}

		set
		{
			this.dataConnectorDefinition = value;
		}
	}

	/// <summary>
	/// Sets this action to use a shared (named) data connector
	/// </summary>
	/// <param name="name">Name of the data connector</param>
	/// <param name="isShared">True for shared data connectors; false for external connection sources.</param>
	public void SetDataConnectorReference(string name, bool isShared)
	{
		this.DataConnectorDefinition.SetReference(name, isShared);
	}

	/// <summary>
	/// The command (action mode) of this action.
	/// </summary>
	public IncomingWebhooksCommandBase Command
	{
		get
		{
			return this.command;
		}

		set
		{
			this.command = value;
		}
	}

	/// <summary>
	/// The receive command which represents the Receive command of the action.
	/// </summary>
	public IncomingWebhooksCommandReceive CommandReceive
	{
		get
		{
			return this.commandReceive;
		}

		private set
		{
			this.commandReceive = value;
		}
	}

	/// <summary>
	/// The confirm command which represents the Confirm command of the action.
	/// </summary>
	public IncomingWebhooksCommandConfirm CommandConfirm
	{
		get
		{
			return this.commandConfirm;
		}

		private set
		{
			this.commandConfirm = value;
		}
	}

	/// <summary>
	/// Reported as Inbound whichever command is selected.
	/// </summary>
	public DependencyKind DependencyKind
	{
		get
		{
			return DependencyKind.Inbound;
		}
	}

	/// <summary>
	/// Validates the properties of this instance and its children.
	/// </summary>
	protected override void ValidatePropertiesOverride(ErrorCollection res)
	{
		this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connection");
		this.Command.ValidateProperties(res, this.Module.Parameters);
	}

	/// <summary>
	/// A description of this instance.
	/// </summary>
	public override string Description
	{
		get
		{
			// While properties are invalid no description is produced; otherwise the result joins
			// the command type's enum description and the connector description with an en dash.
			if (this.ArePropertiesValid)
			{
				return this.CommandType.GetEnumDescription() + " – " + this.DataConnectorDefinition.Description;
			}

			return null;
		}
	}

	public override bool CausesSideEffects
	{
		get
		{
			return this.Command.CausesSideEffects;
		}
	}

	public override void CollectColumnNames()
	{
		Command.CollectColumnNames(this.RefColumnNames);
	}

	public override void CollectParameterNames()
	{
		this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
		this.Command.CollectParameterNames(this.RefParameterNames);
	}

	public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
	{
		return Command.CollectPathDependencies(parameters);
	}

	public override void ReadOverride(XElement data)
	{
		this.DataConnectorDefinition.Read(data.Element("MorphActionParameters_IncomingWebhooks_DataConnectionNew"));

		// Receive is passed as the fallback value. This must run before the next line so that the
		// command element is read into the command matching the saved type; the unselected command
		// keeps its constructor state.
		CommandType = XmlUtil.GetXAttributeEnumValue(data, "CommandType", IncomingWebhooksCommandType.Receive);
		Command.Read(data.Element("MorphActionParameters_IncomingWebhooks_Command"));
	}

	public override XElement Save(string name)
	{
		XElement res = base.Save(name);

		// Only the selected command is written, so the other command's settings are not persisted.
		res.Add(
			this.DataConnectorDefinition.Save("MorphActionParameters_IncomingWebhooks_DataConnectionNew"),
			XmlUtil.CreateAttribute("CommandType", CommandType),
			this.Command.Save("MorphActionParameters_IncomingWebhooks_Command"));

		return res;
	}

	public override ActionBase Clone()
	{
		IncomingWebhooksAction res = base.Clone<IncomingWebhooksAction>();

		res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
		// Passing res makes the copied commands belong to the new action rather than to this one.
		res.CommandReceive = (IncomingWebhooksCommandReceive)this.CommandReceive.Clone(res);
		res.CommandConfirm = (IncomingWebhooksCommandConfirm)this.CommandConfirm.Clone(res);

		// Reassigning the type after the commands are replaced makes res.Command refer to one of
		// res's own command objects rather than whatever the base clone left there.
		res.CommandType = this.CommandType;

		return res;
	}

	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
	{
		this.DataConnectorDefinition.GenerateDocumentation<WebhookEndpointDataConnector>(step.Description, this.Project, sharedDataConnectors, Module.Parameters, this.CommandType.GetEnumDescription() + " webhook mode", "Webhook connection details");
		this.Command.GenerateDocumentation(step);
	}

	public IncomingWebhooksCommandType CommandType
	{
		get
		{
			return this.commandType;
		}

		set
		{
			this.commandType = value;

			// Any enum value other than these two updates the stored type but leaves Command
			// unchanged.
			if (this.commandType == IncomingWebhooksCommandType.Receive)
			{
				this.Command = this.CommandReceive;
			}
			else if (this.commandType == IncomingWebhooksCommandType.Confirm)
			{
				this.Command = this.CommandConfirm;
			}
		}
	}

	public void SetCommand(Type commandType)
	{
		this.CommandType = GetCommandType(commandType);
	}

	public string GetCommandDisplayName(Type commandType)
	{
		return GetCommandType(commandType).GetEnumDescription();
	}

	/// <summary>
	/// Maps a command class to its enum value by exact type comparison, so
	/// typeof(IncomingWebhooksCommandConfirm) gives Confirm, while any other type, including a
	/// subclass, throws ArgumentException.
	/// </summary>
	public static IncomingWebhooksCommandType GetCommandType(Type commandType)
	{
		if (commandType == typeof(IncomingWebhooksCommandReceive)) return IncomingWebhooksCommandType.Receive;
		if (commandType == typeof(IncomingWebhooksCommandConfirm)) return IncomingWebhooksCommandType.Confirm;
		throw new ArgumentException("Unknown command type");
	}

}
