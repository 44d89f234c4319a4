/*
 * Defines a workflow action that triggers one of three remote commands (Refresh, RunFlow,
 * DownloadWorkbookView) over a data connector. The action keeps one instance of each command, all
 * bound to it. The CommandType setter points Command at the matching instance, so switching type
 * keeps each command's own settings. Read restores the connector, then the type, and then reads
 * the Command element into the instance that the type just selected. Clone gives the copy its own
 * command instances and sets the type last, so the copy's Command points at its own objects.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;


namespace Morph.CSContracts.Actions
{
	[DisplayName("Tableau Server command")]
	[HelpTopic("tableaucommand")]
	[MiniHelp("Trigger a Tableau Server/Online action remotely.")]
	[ActionCategory("Workflow", new string[] { "App/Cloud" })]
	[LogicOwner(CodeOwners.Caltavel_Wellazo)]
	public partial class TableauCommandAction : ActionBase, IActionWithDataConnector<TableauDataConnectorBase>, IActionWithCommands
	{
		#region Fields

		// Backing value for CommandType; set it through the property so that _command is repointed
		// as well.
		private TableauCommandType _commandType;
		// The active command. The CommandType setter assigns one of the three instances below to
		// it, though the public Command setter can also replace it directly.
		private TableauCommandBase _command;
		private TableauCommandRefresh _commandRefresh;
		private TableauCommandRunFlow _commandRunFlow;
		private TableauCommandDownloadWorkbookView _commandDownloadWorkbookView;

		// Starts as a fresh definition, so Read, validation and parameter collection can call into
		// it on a new action.
		private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

		#endregion

		#region Constructors

		// The three commands are created before CommandType is set, because the setter copies
		// CommandRefresh into Command; in the other order Command would start as null.
		public TableauCommandAction()
			: base(1, 1)
		{
			this.CommandRefresh = new TableauCommandRefresh(this);
			this.CommandRunFlow = new TableauCommandRunFlow(this);
			this.CommandDownloadWorkbookView = new TableauCommandDownloadWorkbookView(this);
			// Refresh is the starting command, matching the default that ReadOverride uses when
			// the attribute is missing.
			this.CommandType = TableauCommandType.Refresh;
		}

		#endregion

		#region Public Properties

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return _dataConnectorDefinition; }
			set { _dataConnectorDefinition = value; }
		}

		/// <summary>
		/// Assigns a new reference to the same data connector.
		/// </summary>
		public void SetDataConnectorReference(string name, bool isShared)
		{
			this.DataConnectorDefinition.SetReference(name, isShared);
		}

		public TableauCommandBase Command
		{
			get { return _command; }
			set { _command = value; }
		}

		// The private setter means only the constructor and Clone replace this instance;
		// CommandType only chooses between the existing objects.
		public TableauCommandRefresh CommandRefresh
		{
			get { return _commandRefresh; }
			private set { _commandRefresh = value; }
		}

		public TableauCommandRunFlow CommandRunFlow
		{
			get { return _commandRunFlow; }
			private set { _commandRunFlow = value; }
		}

		public TableauCommandDownloadWorkbookView CommandDownloadWorkbookView
		{
			get { return _commandDownloadWorkbookView; }
			private set { _commandDownloadWorkbookView = value; }
		}

		#endregion

		#region Action Overrides

		public DependencyKind DependencyKind => DependencyKind.Command;

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Connector errors are added first, using ERRORS_PARAM_PREFIX; only the active command
			// is validated after that, and the inactive commands are never checked.
			this.DataConnectorDefinition.ValidateProperties(res, Module.Parameters, ERRORS_PARAM_PREFIX);

			this.Command.ValidateProperties(res, Module.Parameters);
		} // method ValidatePropertiesOverride

		#endregion

		#region ActionBase Overrides

		public override string Description
		{
			get
			{
				// Returns null while properties are invalid, so Command and the connector
				// description are read only after validation has passed.
				if (this.ArePropertiesValid)
				{
					return "Trigger the command '" + this.Command.GetDescription()
						+ "' using the connection to " + this.DataConnectorDefinition.Description;
				}
				else
				{
					return null;
				}
			}
		} // property Description

		public override bool CausesSideEffects => true;


		public override void CollectColumnNames()
		{
			// Only the active command's columns are reported; settings kept in the inactive
			// commands add nothing.
			this.Command.CollectColumnNames(this.RefColumnNames);
		} // method CollectColumnNames

		public override void CollectParameterNames()
		{
			this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);

			this.Command.CollectParameterNames(this.RefParameterNames);
		} // method CollectParameterNames


		public override void ReadOverride(XElement data)
		{
			// The "DataConnectorDefinition" element is assumed to be present; the null-forgiving
			// operator only silences the compiler.
			this.DataConnectorDefinition.Read(data.Element("DataConnectorDefinition")!);

			// A missing attribute falls back to Refresh, and the setter switches Command before
			// the next line reads into it.
			this.CommandType = XmlUtil.GetXAttributeEnumValue<TableauCommandType>(data, @"commandType", TableauCommandType.Refresh);

			// This must come after the CommandType line above, or the saved settings would be
			// loaded into whichever command was active before.
			this.Command.Read(data.Element("Command")!);
		}

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			// Only the active command is written, under "Command". After a save and reload, the
			// inactive commands come back with their constructor state.
			res.Add(new object[]
			{
				this.DataConnectorDefinition.Save("DataConnectorDefinition"),
				XmlUtil.CreateAttribute(@"commandType", this.CommandType),
				this.Command.Save("Command")
			});
			return res;
		}

		public override ActionBase Clone()
		{
			var res = base.Clone<TableauCommandAction>();
			res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
			// Each command is cloned with the new action as its owner, so the copies refer back to
			// res and not to this action.
			res.CommandRefresh = (TableauCommandRefresh)this.CommandRefresh.Clone(res);
			res.CommandRunFlow = (TableauCommandRunFlow)this.CommandRunFlow.Clone(res);
			res.CommandDownloadWorkbookView = (TableauCommandDownloadWorkbookView)this.CommandDownloadWorkbookView.Clone(res);
			// Set after the command copies so that the setter points res.Command at res's own
			// instance and not at the source's.
			res.CommandType = this.CommandType;

			return res;
		}

		public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			// Resolves the actual connector from the shared connectors, the project's connectors
			// and module parameters; its runtime type drives the connector documentation.
			DataConnectorBase dataConnector = this.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, this.Project.DataConnectors, this.Module.Parameters);
			this.DataConnectorDefinition.GenerateDocumentation(dataConnector.GetType(), step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, ERRORS_PARAM_PREFIX, ".");

			this.Command.GenerateDocumentation(step);
		} // method GenerateDocumentation

		#endregion

		#region Public Interface

		public TableauCommandType CommandType
		{
			get
			{
				return _commandType;
			}

			// An enum value that matches none of the three branches stores the type but leaves
			// Command unchanged.
			set
			{
				_commandType = value;

				if (_commandType == TableauCommandType.Refresh)
				{
					this.Command = this.CommandRefresh;
				}
				else if (_commandType == TableauCommandType.RunFlow)
				{
					this.Command = this.CommandRunFlow;
				}
				else if (_commandType == TableauCommandType.DownloadWorkbookView)
				{
					this.Command = this.CommandDownloadWorkbookView;
				}
			}
		}

		/// <summary>
		/// Sets the command type according to the supplied type.
		/// </summary>
		public void SetCommand(Type commandType)
		{
			// Throws ArgumentException for types that GetCommandType does not know.
			this.CommandType = GetCommandType(commandType);
		}

		public string GetCommandDisplayName(Type commandType)
		{
			return EnumUtil.GetEnumDescription(GetCommandType(commandType));
		}

		// Matches exact types only, so a subclass of a command type is not recognised. For
		// example, typeof(TableauCommandRunFlow) gives RunFlow, while typeof(string) reaches the
		// throw.
		public static TableauCommandType GetCommandType(Type commandType)
		{
			if (commandType == typeof(TableauCommandRefresh))
			{
				return TableauCommandType.Refresh;
			}

			if (commandType == typeof(TableauCommandRunFlow))
			{
				return TableauCommandType.RunFlow;
			}
			
			if (commandType == typeof(TableauCommandDownloadWorkbookView))
			{
				return TableauCommandType.DownloadWorkbookView;
			}

			throw new ArgumentException("Unknown command type!");
		}
		#endregion
	} // class TableauCommandAction
} // Morph.CSContracts.Actions
