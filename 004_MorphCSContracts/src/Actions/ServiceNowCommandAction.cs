using System.Xml.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using Morph.CSContracts.Attributes;
using System.Collections.Generic;
using System.Linq;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// Holds mappings of source columns to ServiceNow fields
	/// </summary>
	public class ServiceNowColumnMappingCollection : NamePairCollection
	{
		public ServiceNowColumnMappingCollection()
		{
		}

		public ServiceNowColumnMappingCollection(IEnumerable<NamePair> items) : base()
		{
			AddRange( items );
		}

		/// <summary>
		/// Reports a single error and stops when there are no mappings, so no per-field errors are
		/// added on top of it. Source column existence is checked only when the metadata dataset is
		/// calculated.
		/// </summary>
		public void ValidateProperties( ErrorCollection res, MetaDataset mds )
		{
			if ( CollectionUtil.IsListNullOrEmpty( this ) )
			{
				res.Add( ErrorStringConstants.ColumnMappingCollectionRequired );
				return;
			}

			// ServiceNow field name can't be empty
			foreach ( NamePair cp in this )
				ValidationUtil.ValidateRequiredStringProperty( res, cp.Name2,
					ErrorStringConstants.ServiceNowColumnNameMissing, false );

			// ServiceNow field names should be unique in this mapping
			ValidationUtil.ValidateDuplicateNames( res, Names2,
				ErrorStringConstants.ServiceNowDestinationColumnAlreadyUsed, false );

			// Names1 are the source columns. They can only be checked against a dataset whose
			// columns are known.
			if ( MetaDataset.IsCalculated( mds ) )
				ValidationUtil.ValidateColumnsExistence( res, mds.Dataset, Names1 );
		}

		public ServiceNowColumnMappingCollection Clone()
		{
			return new ServiceNowColumnMappingCollection( this.Select( i => i.Clone() ) );
		}
	}

	/// <summary>
	/// Represents type of the commands the action executes.
	/// Each command represents a different ServiceNow API method.
	/// </summary>
	public enum ServiceNowCommandType
	{
		/// <summary>
		/// Represents ServiceNow PATCH method: update records in a ServiceNow table
		/// </summary>
		[Description( "Update records" )]
		Update,

		/// <summary>
		/// Represents ServiceNow DELETE method: delete records from a ServiceNow table
		/// </summary>
		[Description( "Delete records" )]
		Delete,
	}

	/// <summary>
	/// An action that alters the state of ServiceNow: updates/deletes records in a ServiceNow table
	/// </summary>
	[DisplayName("Update/delete records in ServiceNow")]
	[HelpTopic("servicenowcommand")]
	[MiniHelp("Update/delete records in a ServiceNow table.")]
	[ActionCategory("Workflow", "App/Cloud")]
	[UnavailableInFreeVersion]
	[UiOwner( CodeOwners.Prileren_Zaltezo )]
	[LogicOwner( CodeOwners.Prileren_Zaltezo )]
	public class ServiceNowCommandAction : ActionBase, IActionWithDataConnector<ServiceNowDataConnector>, IActionWithCommands
	{
		#region IActionWithDataConnector
		/// <summary>
		/// Encapsulates properties of the ServiceNow data connector used by the action
		/// </summary>
		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return ddataConnectorDefinition_; }
			set { ddataConnectorDefinition_ = value; }
		}

		private DataConnectorDefinition ddataConnectorDefinition_ = new DataConnectorDefinition();

		/// <summary>
		/// Sets reference to shared data connector instead of data connector definition
		/// </summary>
		/// <param name="name">Name of shared data connector</param>
		/// <param name="isShared">Whether the given name is a name of shared data connector</param>
		public void SetDataConnectorReference( string name, bool isShared )
		{
			DataConnectorDefinition.SetReference( name, isShared );
		}
		#endregion

		/// <summary>
		/// Name of the ServiceNow table in which to update/delete records
		/// </summary>
		public TypifiedText TableName
		{
			get { return ttableName_; }
			set { ttableName_ = value; }
		}

		private TypifiedText ttableName_ = new TypifiedText( TypifiedTextType.Text );


		#region Commands

		/// <summary>
		/// Command to execute.
		/// </summary>
		public ServiceNowCommandBase Command { get; set; }

		/// <summary>
		/// Command that represents PATCH: Update records in a ServiceNow table
		/// </summary>
		public ServiceNowCommandUpdate CommandUpdate
		{
			get => commandUpdate_;
			private set => commandUpdate_ = value;
		}

		private ServiceNowCommandUpdate commandUpdate_;
		/// <summary>
		/// Command that represents DELETE: Delete records from a ServiceNow table
		/// </summary>
		public ServiceNowCommandDelete CommandDelete
		{
			get => commandDelete_;
			private set => commandDelete_ = value;
		}

		private ServiceNowCommandDelete commandDelete_;
		#endregion

		#region IActionWithCommands members
		/// <summary>
		/// Property that abstracts the ServiceNow data connector command kind for the purpose of autocompletion
		/// </summary>
		public DependencyKind DependencyKind
		{
			get { return DependencyKind.Command; }
		}
		#endregion

		#region Constructor
		public ServiceNowCommandAction()
			: base( 1, 1 )
		{
			// Both command objects are created up front and kept for the action's lifetime, so
			// switching CommandType never loses the settings entered for the other command.
			CommandUpdate = new ServiceNowCommandUpdate( this );
			CommandDelete = new ServiceNowCommandDelete( this );

			// default command
			CommandType = ServiceNowCommandType.Update;
		}
		#endregion

		/// <summary>
		/// The type of the command the action will execute
		/// </summary>
		public ServiceNowCommandType CommandType
		{
			get { return commandType; }
			set
			{
				commandType = value;
				// sync Command property with the selected command object
				switch ( commandType )
				{
					case ServiceNowCommandType.Update:
						Command = CommandUpdate;
						break;
					case ServiceNowCommandType.Delete:
						Command = CommandDelete;
						break;
				}
			}
		}

		private ServiceNowCommandType commandType;

		/// <summary>
		/// Sets the current command type by providing one of command types available in this action as an argument
		/// </summary>
		public void SetCommand( Type commandType )
		{
			CommandType = GetCommandType( commandType );
		}

		public string GetCommandDisplayName( Type commandType )
		{
			return EnumUtil.GetEnumDescription( GetCommandType( commandType ) );
		}

		/// <summary>
		/// Maps a command class to its enum value. Any type other than the two command classes,
		/// including a derived type, throws ArgumentException.
		/// </summary>
		public static ServiceNowCommandType GetCommandType( Type commandType )
		{
			// check which command type represents the passed type
			if ( commandType == typeof( ServiceNowCommandUpdate ) )
				return ServiceNowCommandType.Update;
			if ( commandType == typeof( ServiceNowCommandDelete ) )
				return ServiceNowCommandType.Delete;
			else
				throw new ArgumentException( ErrorStringConstants.UnknownActionSubtype );
		}

		protected override void ValidatePropertiesOverride( ErrorCollection res )
		{
			// Validation order is connector, table name, then command. All three add to the same
			// collection, so every error is reported together.
			DataConnectorDefinition.ValidateProperties( res, Module.Parameters, ErrorStringConstants.DataConnectorProperties );
			TableName.ValidateProperties( res, ErrorStringConstants.TableName, true, Module.Parameters, FirstInput );

			Command.ValidateProperties( res, Module.Parameters );
		}

		public override string Description
		{
			get
			{
				// If properties are invalid, just return null.
				if ( !ArePropertiesValid )
					return null;

				return Command.GetDescription( TableName.ToString( ErrorStringConstants.Table,
					ErrorStringConstants.TableName, false, String.Empty ) )
					+ ErrorStringConstants.From
					+ DataConnectorDefinition.Description;
			}
		}

		public override Boolean CausesSideEffects
		{
			// The action writes to an external system, so it always reports side effects.
			get { return true; }
		}

		public override void CollectColumnNames()
		{
			TableName.CollectColumnNames( RefColumnNames );
			Command.CollectColumnNames( RefColumnNames );
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames( RefParameterNames );
			TableName.CollectParameterNames( RefParameterNames );

			Command.CollectParameterNames( RefParameterNames );
		}

		public override void ReadOverride( XElement data )
		{
			DataConnectorDefinition.Read( data.Element( CommandActionConstants.DataConnectorDefinitionElement ) );
			TableName.Read( data.Element( CommandActionConstants.TableNameElement ) );
			// The command type must be read before Command.Read, because setting it selects which
			// command object the Command element is loaded into. A missing attribute falls back to
			// Update.
			CommandType = XmlUtil.GetXAttributeEnumValue( data, CommandActionConstants.CommandAttribute, ServiceNowCommandType.Update );
			Command.Read( data.Element( CommandActionConstants.CommandTypeElement ) );
		}

		public override XElement Save( String name )
		{
			XElement el = base.Save( name );
			// The attribute holds CommandType, and only the active command's settings are written
			// under the command element. The inactive command's settings are not saved, so after a
			// reload it starts out with the settings from its constructor.
			el.Add( new object[] {
				DataConnectorDefinition.Save(CommandActionConstants.DataConnectorDefinitionElement),
				TableName.Save(CommandActionConstants.TableNameElement),
				XmlUtil.CreateAttribute(CommandActionConstants.CommandAttribute, CommandType),
				Command.Save(CommandActionConstants.CommandTypeElement)
			} );

			return el;
		}

		public override ActionBase Clone()
		{
			// Clone<T>() copies the fields shallowly, so the connector definition, table name and
			// both commands are replaced with deep copies here; otherwise the clone would share
			// mutable state with this action.
			ServiceNowCommandAction res = Clone<ServiceNowCommandAction>();
			res.DataConnectorDefinition = DataConnectorDefinition.Clone();
			res.TableName = TableName.Clone();
			// Each command is cloned with the new action as its owner, so it does not point back
			// at the action being copied.
			res.CommandUpdate = (ServiceNowCommandUpdate)CommandUpdate.Clone( res );
			res.CommandDelete = (ServiceNowCommandDelete)CommandDelete.Clone( res );
			// CommandType is assigned only after both command clones exist, because its setter
			// repoints Command at res's own CommandUpdate/CommandDelete. Assigning it earlier
			// would leave Command on this action's command objects.
			res.CommandType = CommandType;

			return res;
		}

		public override void GenerateDocumentation( Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors )
		{
			// The default branch is reached only for a CommandType outside the enum. It falls back
			// to a generic text and the TablesMissing message.
			switch ( CommandType )
			{
				case ServiceNowCommandType.Update:
					DataConnectorDefinition.GenerateDocumentation<ServiceNowDataConnector>( step.Description, Project, sharedDataConnectors, Module.Parameters,
															GlobalConstants.UpdateRecordsIn +
															TableName.ToString( ErrorStringConstants.Table, ErrorStringConstants.TableName, false, String.Empty ) +
															GlobalConstants.Period, String.Empty );
					break;
				case ServiceNowCommandType.Delete:
					DataConnectorDefinition.GenerateDocumentation<ServiceNowDataConnector>( step.Description, Project, sharedDataConnectors, Module.Parameters,
															GlobalConstants.DeleteRecordsIn +
															TableName.ToString( ErrorStringConstants.Table, ErrorStringConstants.TableName, false, String.Empty ) +
															GlobalConstants.Period, String.Empty );
					break;
				default:
					DataConnectorDefinition.GenerateDocumentation<ServiceNowDataConnector>( step.Description, Project, sharedDataConnectors, Module.Parameters,
															GlobalConstants.UpdateOrDeleteRecordsIn,
															ErrorStringConstants.TablesMissing );
					break;
			}
			// The command's own documentation is appended after the connector text, whatever the
			// branch.
			Command.GenerateDocumentation( step );
		}
	}
}
