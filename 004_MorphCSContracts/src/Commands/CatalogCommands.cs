/*
 * Defines five catalog commands on the shared base: create a directory under a parent path, delete
 * a directory, delete fields from an item, delete an item, and get an item's metric value. Each
 * holds its targets as CatalogAssetDefinition or TypifiedText objects and passes column and
 * parameter collection, validation, documentation, XML reading and writing, and cloning on to
 * them, adding its own flags or mode. Validation checks the targets against the owning action's
 * first input, so Action must be set before ValidateProperties runs. Documentation is built by
 * appending text to a Step's description, with an extra paragraph or list for the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Creates DirectoryName inside ParentPath; FailIfExists chooses between failing and doing
    /// nothing when the directory already exists, as the generated documentation states.
    /// </summary>
    [HelpTopic( "catalogcommand-createdirectory" )]
    [ActionCapability( ActionCapability.CreateCatalogDirectory )]
    public class CatalogCommandCreateDirectory : CatalogCommandBase
	{
		private bool _failIfExists;
		private CatalogAssetDefinition _parentPath = new CatalogAssetDefinition();
		/// <summary>
		/// Unlike the parent path, the name is a TypifiedText, created with the Text type.
		/// </summary>
		private TypifiedText _directoryName = new TypifiedText( TypifiedTextType.Text );

		public CatalogCommandCreateDirectory( CatalogCommandAction action ) : base( action )
		{
		}

		public CatalogAssetDefinition ParentPath
		{
			get => _parentPath;
			set => _parentPath = value;
		}

		public TypifiedText DirectoryName
		{
			get => _directoryName;
			set => _directoryName = value;
		}

		public bool FailIfExists
		{
			get => _failIfExists;
			set => _failIfExists = value;
		}

		public override string GetDescription()
		{
			return @"Create directory """ + DirectoryName.ToString( StringRepresentationType.Source, "directory", false, string.Empty ) + @""" in folder """ + ParentPath.ToString( StringRepresentationType.Source );
		}

		/// <summary>
		/// References from the parent path come first, then those from the directory name; the list
		/// gains entries without any removal of duplicates.
		/// </summary>
		public override void CollectColumnNames( List<string> refColumnNames )
		{
			ParentPath.CollectColumnNames( refColumnNames );
			DirectoryName.CollectColumnNames( refColumnNames );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			ParentPath.CollectParameterNames( refParameterNames );
			DirectoryName.CollectParameterNames( refParameterNames );
		}

		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			// The labels passed to each target name the property that an error belongs to in res.
			base.ValidateProperties( res, parameters );

			ParentPath.ValidateProperties( res, "Parent Path", parameters, Action.FirstInput );
			DirectoryName.ValidateProperties( res, "Directory Name", true, parameters, Action.FirstInput );
		}

		public override void GenerateDocumentation( Step step )
		{
			step.Description.AddText( @"Create directory """ );
			DirectoryName.AddAsPathToDocumentation( step.Description, "directory", string.Empty, false );
			step.Description.AddText( @""" in folder """ );
			ParentPath.AddAsPathToDocumentation( step.Description );
			step.Description.AddText( "." );
			// The paragraph follows FailIfExists: true gives "fail", false gives "do nothing".
			step.AddParagraph( @"If the directory already exists, the command will " + ( FailIfExists ? @"fail" : @"do nothing" ) + "." );
		}

		public override void Read( XElement data )
		{
			// Child element names must match the ones Save writes; a missing FailIfExists
			// attribute reads as false.
			ParentPath.Read( data.Element( @"ParentPath" ) );
			DirectoryName.Read( data.Element( @"DirectoryName" ) );
			FailIfExists = XmlUtil.GetXAttributeBoolValue( data, @"FailIfExists", false );
		}

		public override XElement Save( string name )
		{
			// XElement places an XAttribute among the attributes wherever it appears in the
			// content, so FailIfExists can follow the child elements here.
			return new XElement( name,
				ParentPath.Save( @"ParentPath" ),
				DirectoryName.Save( @"DirectoryName" ),
				XmlUtil.CreateAttribute( @"FailIfExists", FailIfExists )
			);
		}

		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			// Path and name are cloned rather than shared with the copy, which is bound to the
			// given action.
			return new CatalogCommandCreateDirectory( action )
			{
				FailIfExists = FailIfExists, ParentPath = ParentPath.Clone(), DirectoryName = DirectoryName.Clone(),
			};
		}
	}
	
	/// <summary>
	/// Deletes the directory at DirectoryPath; FailIfNotExists chooses between failing and doing
	/// nothing when the directory is absent.
	/// </summary>
	[HelpTopic( "catalogcommand-deletedirectory" )]
    [ActionCapability( ActionCapability.DeleteCatalogDirectory )]
    public class CatalogCommandDeleteDirectory : CatalogCommandBase
	{
		private bool _failIfNotExists;
		private CatalogAssetDefinition _directoryPath = new CatalogAssetDefinition();

		public CatalogCommandDeleteDirectory( CatalogCommandAction action ) : base( action )
		{
		}

		public CatalogAssetDefinition DirectoryPath
		{
			get => _directoryPath;
			set => _directoryPath = value;
		}

		public bool FailIfNotExists
		{
			get => _failIfNotExists;
			set => _failIfNotExists = value;
		}

		public override string GetDescription()
		{
			return @"Delete directory """ + DirectoryPath.ToString( StringRepresentationType.Source ) + ".";
		}

		public override void CollectColumnNames( List<string> refColumnNames )
		{
			DirectoryPath.CollectColumnNames( refColumnNames );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			DirectoryPath.CollectParameterNames( refParameterNames );
		}

		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			base.ValidateProperties( res, parameters );

			// Only the path is checked, since the flag has no invalid value.
			DirectoryPath.ValidateProperties( res, "Directory Path", parameters, Action.FirstInput );
		}

		public override void GenerateDocumentation( Step step )
		{
			step.Description.AddText( @"Delete directory """ );
			DirectoryPath.AddAsPathToDocumentation( step.Description );
			step.Description.AddText( "." );
			// Paragraph text follows FailIfNotExists: true gives "fail", false gives "do nothing".
			step.AddParagraph( @"If the directory does not exist, the command will " + ( FailIfNotExists ? @"fail" : @"do nothing" ) + "." );
		}

		public override void Read( XElement data )
		{
			// The element name DirectoryPath and the attribute FailIfNotExists are shared with
			// Save.
			DirectoryPath.Read( data.Element( @"DirectoryPath" ) );
			FailIfNotExists = XmlUtil.GetXAttributeBoolValue( data, @"FailIfNotExists", false );
		}

		public override XElement Save( string name )
		{
			return new XElement( name, DirectoryPath.Save( "DirectoryPath" ), XmlUtil.CreateAttribute( "FailIfNotExists", FailIfNotExists ) );
		}

		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			return new CatalogCommandDeleteDirectory( action ) { DirectoryPath = DirectoryPath.Clone(), FailIfNotExists = FailIfNotExists };
		}
	}
	
    /// <summary>
    /// Deletes either every field of the item or only the listed FieldNames, as Mode selects. The
    /// list is saved and cloned in both modes, so it survives switching Mode to All and back.
    /// </summary>
    [HelpTopic( "catalogcommand-deletefields" )]
    [ActionCapability( ActionCapability.DeleteCatalogAssetFields )]
    public class CatalogCommandDeleteFields : CatalogCommandBase
	{
		/// <summary>
		/// A new instance starts at the enum's default value, while Read falls back to All when the
		/// attribute is missing.
		/// </summary>
		private CatalogCommandDeleteFieldsMode _mode;
		private CatalogAssetDefinition _itemPath = new CatalogAssetDefinition();
		private StringCollection _fieldNames = new StringCollection();

		public CatalogCommandDeleteFields( CatalogCommandAction action ) : base( action )
		{
		}

		public CatalogAssetDefinition ItemPath
		{
			get => _itemPath;
			set => _itemPath = value;
		}

		public StringCollection FieldNames
		{
			get => _fieldNames;
			set => _fieldNames = value;
		}

		public CatalogCommandDeleteFieldsMode Mode
		{
			get => _mode;
			set => _mode = value;
		}

		/// <summary>
		/// Example: Selected with one name gives "Delete selected field ...", with three names
		/// "Delete 3 selected fields ..."; any other mode says "all fields".
		/// </summary>
		public override string GetDescription()
		{
			string recordMatching = @"all fields";
			if ( Mode == CatalogCommandDeleteFieldsMode.Selected )
			{
				recordMatching = FieldNames?.Count == 1 ? @"selected field" : $"{FieldNames?.Count} selected fields";
			}

			return "Delete " + recordMatching + @" from item """ + ItemPath.ToString( StringRepresentationType.Source );
		}

		/// <summary>
		/// Only the item path contributes columns and parameters; field names are plain strings
		/// here.
		/// </summary>
		public override void CollectColumnNames( List<string> refColumnNames )
		{
			ItemPath.CollectColumnNames( refColumnNames );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			ItemPath.CollectParameterNames( refParameterNames );
		}

		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			base.ValidateProperties( res, parameters );

			ItemPath.ValidateProperties( res, "Item Path", parameters, Action.FirstInput );

			// In Selected mode an empty list is an error, since nothing would be deleted; All mode
			// ignores the list.
			if ( Mode == CatalogCommandDeleteFieldsMode.Selected && !FieldNames.Any() )
			{
				res.Add( "No Field Names are defined" );
			}
		}

		public override void GenerateDocumentation( Step step )
		{
			// Any Mode value other than All or Selected throws ArgumentOutOfRangeException, so a
			// new enum member needs its own case here.
			switch ( Mode )
			{
				case CatalogCommandDeleteFieldsMode.All:
					step.Description.AddText( @"Delete all fields from item """ );
					ItemPath.AddAsFileToDocumentation( step.Description );
					step.Description.AddText( ".");
					break;
				
				case CatalogCommandDeleteFieldsMode.Selected:
					step.Description.AddText( @"Delete the following fields from the item """ );
					ItemPath.AddAsFileToDocumentation( step.Description);
					step.Description.AddText( @""":" );
					// The selected names become an unordered list appended to the step after the
					// description.
					step.Items.Add( new List( ListType.Unordered, FieldNames ) );
					break;
				
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override void Read( XElement data )
		{
			// The path is stored under the ItemPath element here, whereas the delete-item and
			// metric commands use an element named Item.
			ItemPath.Read( data.Element( @"ItemPath" ) );
			FieldNames.Read( data.Element( "FieldNames" ) );
			Mode = XmlUtil.GetXAttributeEnumValue( data, @"Mode", CatalogCommandDeleteFieldsMode.All );
		}

		public override XElement Save( string name )
		{
			return new XElement( name,
				ItemPath.Save( @"ItemPath" ),
				FieldNames.Save( "FieldNames" ),
				XmlUtil.CreateAttribute( "Mode", Mode )
			);
		}

		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			// Path and name list are cloned, so the copy's list can change without altering this
			// command's list.
			return new CatalogCommandDeleteFields( action ) { ItemPath = ItemPath.Clone(), FieldNames = FieldNames.Clone(), Mode = Mode };
		}
	}
	
    /// <summary>
    /// Deletes one item; FailIfNotExists chooses between failing and doing nothing when the item
    /// does not exist.
    /// </summary>
    [HelpTopic( "catalogcommand-deleteitem" )]
    [ActionCapability( ActionCapability.DeleteCatalogAsset )]
    public class CatalogCommandDeleteItem : CatalogCommandBase
	{
		private bool _failIfNotExists;
		private CatalogAssetDefinition _itemPath = new CatalogAssetDefinition();

		public CatalogCommandDeleteItem( CatalogCommandAction action ) : base( action )
		{
		}

		public CatalogAssetDefinition ItemPath
		{
			get => _itemPath;
			set => _itemPath = value;
		}

		public bool FailIfNotExists
		{
			get => _failIfNotExists;
			set => _failIfNotExists = value;
		}

		public override string GetDescription()
		{
			return @"Delete item """ + ItemPath.ToString( StringRepresentationType.Source ) + ".";
		}

		public override void CollectColumnNames( List<string> refColumnNames )
		{
			ItemPath.CollectColumnNames( refColumnNames );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			ItemPath.CollectParameterNames( refParameterNames );
		}

		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			base.ValidateProperties( res, parameters );

			// The path is checked against the action's first input, as the other commands check
			// theirs.
			ItemPath.ValidateProperties( res, "Item Path", parameters, Action.FirstInput );
		}

		public override void GenerateDocumentation( Step step )
		{
			step.Description.AddText( @"Delete item """ );
			ItemPath.AddAsFileToDocumentation( step.Description );
			step.Description.AddText( "." );
			step.AddParagraph( @"If the item does not exist, the command will " + ( FailIfNotExists ? @"fail" : @"do nothing" ) + "." );
		}

		public override void Read( XElement data )
		{
			// The XML element is Item, not ItemPath, in both Read and Save; renaming only one side
			// would stop saved commands from loading their path.
			ItemPath.Read( data.Element( @"Item" ) );
			FailIfNotExists = XmlUtil.GetXAttributeBoolValue( data, @"FailIfNotExists", false );
		}

		public override XElement Save( string name )
		{
			return new XElement( name, ItemPath.Save( @"Item" ), XmlUtil.CreateAttribute( "FailIfNotExists", FailIfNotExists ) );
		}

		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			return new CatalogCommandDeleteItem( action ) { ItemPath = ItemPath.Clone(), FailIfNotExists = FailIfNotExists };
		}
	}
	
    /// <summary>
    /// Gets a metric value for one item; AppendColumn is saved as an attribute, read back with a
    /// default of false, and copied on clone.
    /// </summary>
    [HelpTopic( "catalogcommand-getmetricvalue" )]
    [ActionCapability( ActionCapability.GetMetric )]
    public class CatalogCommandGetMetricValue : CatalogCommandBase
	{
		private bool _appendColumn;
		private CatalogAssetDefinition _itemPath = new CatalogAssetDefinition();

		public CatalogCommandGetMetricValue( CatalogCommandAction action ) : base( action )
		{
		}

		public CatalogAssetDefinition ItemPath
		{
			get => _itemPath;
			set => _itemPath = value;
		}

		public bool AppendColumn
		{
			get => _appendColumn;
			set => _appendColumn = value;
		}

		public override string GetDescription()
		{
			return @"Get metric value of """ + ItemPath.ToString( StringRepresentationType.Source );
		}

		public override void CollectColumnNames( List<string> refColumnNames )
		{
			ItemPath.CollectColumnNames( refColumnNames );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			ItemPath.CollectParameterNames( refParameterNames );
		}

		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			base.ValidateProperties( res, parameters );

			ItemPath.ValidateProperties( res, "Item Path", parameters, Action.FirstInput );
		}

		/// <summary>
		/// The documentation names only the item, with no paragraph for AppendColumn.
		/// </summary>
		public override void GenerateDocumentation( Step step )
		{
			step.Description.AddText( @"Get metric value of """ );
			ItemPath.AddAsFileToDocumentation( step.Description );
			step.Description.AddText( "." );
		}

		public override void Read( XElement data )
		{
			// Uses the Item element name as well, matching Save below.
			ItemPath.Read( data.Element( @"Item" ) );
			AppendColumn = XmlUtil.GetXAttributeBoolValue( data, @"AppendColumn", false );
		}

		public override XElement Save( string name )
		{
			return new XElement( name, ItemPath.Save( @"Item" ), XmlUtil.CreateAttribute( @"AppendColumn", AppendColumn ) );
		}

		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			// The copy gets a cloned path and the same AppendColumn value, bound to the given
			// action.
			return new CatalogCommandGetMetricValue( action ) { ItemPath = ItemPath.Clone(), AppendColumn = AppendColumn };
		}
	}
}
