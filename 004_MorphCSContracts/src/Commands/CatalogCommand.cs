/*
 * Defines a catalog command that adds or updates the fields of one catalog item from rows of
 * input, plus the abstract base that catalog commands derive from. The base stores the owning
 * CatalogCommandAction and gives hooks that do nothing by default, with Save returning null unless
 * a subclass overrides it. The derived command hands item-related work to its
 * CatalogAssetDefinition and adds its own column settings, so collecting names, validating and
 * documenting each handle the item first and then the columns. Read and Save use the same
 * attribute names and the same Item child element, so a change to one must be made in the other.
 */
using System;
using System.Collections.Generic;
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
    [HelpTopic( "catalogcommand-addorupdatefields" )]
    [ActionCapability( ActionCapability.UpdateCatalogAssetMetadata )]
    public class CatalogCommandAddOrUpdateFields : CatalogCommandBase
	{
		/// <summary>
		/// When set, the generated documentation says that fields absent from the input are removed
		/// from the item; the flag is also saved, read and cloned.
		/// </summary>
		private bool _deleteItemFieldsNotOnList;

		/// <summary>
		/// Created with the instance so that Item is non-null for every delegated call unless a
		/// caller assigns null.
		/// </summary>
		private CatalogAssetDefinition _item = new CatalogAssetDefinition();
		private string _fieldNameColumnName = string.Empty;

		/// <summary>
		/// Each Use flag decides whether its column name is collected, validated and documented;
		/// the name itself is still saved and read while the flag is off.
		/// </summary>
		private bool _useDescriptionColumn;
		private string _descriptionsColumnName = string.Empty;
		
		private bool _useIsOptionalColumn;
		private string _isOptionalColumnName = string.Empty;

		/// <summary>
		/// The base keeps the action, which ValidateProperties later needs for its FirstInput.
		/// </summary>
		public CatalogCommandAddOrUpdateFields( CatalogCommandAction action ) : base( action )
		{
		}
		
		public CatalogAssetDefinition Item
		{
			get => _item;
			set => _item = value;
		}

		public bool DeleteItemFieldsNotOnList
		{
			get => _deleteItemFieldsNotOnList;
			set => _deleteItemFieldsNotOnList = value;
		}

		public string FieldNameColumnName
		{
			get => _fieldNameColumnName;
			set => _fieldNameColumnName = value;
		}

		public bool UseDescriptionColumn
		{
			get => _useDescriptionColumn;
			set => _useDescriptionColumn = value;
		}

		public string DescriptionsColumnName
		{
			get => _descriptionsColumnName;
			set => _descriptionsColumnName = value;
		}

		public bool UseIsOptionalColumn
		{
			get => _useIsOptionalColumn;
			set => _useIsOptionalColumn = value;
		}

		public string IsOptionalColumnName
		{
			get => _isOptionalColumnName;
			set => _isOptionalColumnName = value;
		}

		public override string GetDescription()
		{
			return @"Add or update fields of """ + Item.ToString( StringRepresentationType.Source ) + @""" from selected columns of input.";
		}

		/// <summary>
		/// Appends to the caller's list rather than replacing it: the item's own column references
		/// come first, then the field-name column in every case, then each optional column only
		/// when enabled. Example: with only UseDescriptionColumn on, the list gains the item's
		/// columns, then FieldNameColumnName, then DescriptionsColumnName.
		/// </summary>
		public override void CollectColumnNames( List<string> refColumnNames )
		{
			Item.CollectColumnNames( refColumnNames );
			refColumnNames.Add( FieldNameColumnName );
			if ( UseDescriptionColumn ) refColumnNames.Add( DescriptionsColumnName );
			if ( UseIsOptionalColumn ) refColumnNames.Add( IsOptionalColumnName );
		}

		public override void CollectParameterNames( List<string> refParameterNames )
		{
			Item.CollectParameterNames( refParameterNames );
		}

		/// <summary>
		/// Errors accumulate in res rather than stopping at the first one; the item is checked
		/// against the action's first input, and each optional column name is required only while
		/// its Use flag is on.
		/// </summary>
		public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
			base.ValidateProperties( res, parameters );

			Item.ValidateProperties( res, "Item", parameters, Action.FirstInput );
			ValidationUtil.ValidateRequiredStringProperty( res, FieldNameColumnName, "Field Name Column", false );
			if ( UseDescriptionColumn ) ValidationUtil.ValidateRequiredStringProperty( res, DescriptionsColumnName, "Descriptions Column", false );
			if ( UseIsOptionalColumn ) ValidationUtil.ValidateRequiredStringProperty( res, IsOptionalColumnName, "Is Optional Column", false );
		}

		/// <summary>
		/// Text is appended in a fixed order: the item reference, then a sentence for each enabled
		/// option, and the field-name sentence last.
		/// </summary>
		public override void GenerateDocumentation( Step step )
		{
			step.Description.AddText( @"Add or update fields of """ );
			Item.AddAsFileToDocumentation( step.Description );
			step.Description.AddText( @""" according to selected columns of input." );
			if ( DeleteItemFieldsNotOnList ) step.Description.AddText( @"If the item contains any fields that are not in the input, these fields will be removed." );
			if ( UseDescriptionColumn ) step.Description.AddText( @"If an input column """ + ContractsUtil.ColumnName( DescriptionsColumnName ) + @""" is defined, its value will be used as the field description." );
			if ( UseIsOptionalColumn ) step.Description.AddText( @"If an input column """ + ContractsUtil.ColumnName( IsOptionalColumnName ) + @""" is defined, its value will be used to indicate if the field is optional." );
			step.Description.AddText( @"The value of input column """ + ContractsUtil.ColumnName( FieldNameColumnName ) + @""" will be used as the field name." );
		}

		/// <summary>
		/// A missing boolean attribute reads as false; all three column names are read whatever the
		/// flags say.
		/// </summary>
		public override void Read( XElement data )
		{
			Item.Read( data.Element( "Item" ) );
			UseDescriptionColumn = XmlUtil.GetXAttributeBoolValue( data, "UseDescriptionColumn", false );
			UseIsOptionalColumn = XmlUtil.GetXAttributeBoolValue( data, "UseIsOptionalColumn", false );
			FieldNameColumnName = XmlUtil.GetXAttributeValue( data, "FieldNameColumnName", true, false );
			DescriptionsColumnName = XmlUtil.GetXAttributeValue( data, "DescriptionsColumnName", true, false );
			IsOptionalColumnName = XmlUtil.GetXAttributeValue( data, "IsOptionalColumnName", true, false );
			DeleteItemFieldsNotOnList = XmlUtil.GetXAttributeBoolValue( data, "DeleteItemFieldsNotOnList", false );
		}

		/// <summary>
		/// Flags and names go out as attributes and the item as an Item child element, the element
		/// Read looks for.
		/// </summary>
		public override XElement Save( string name )
		{
			return new XElement( name,
				XmlUtil.CreateAttribute( @"DeleteItemFieldsNotOnList", DeleteItemFieldsNotOnList ),
				XmlUtil.CreateAttribute(@"UseDescriptionColumn", UseDescriptionColumn),
				XmlUtil.CreateAttribute( @"UseIsOptionalColumn", UseIsOptionalColumn ),
				XmlUtil.CreateAttribute( @"FieldNameColumnName", FieldNameColumnName ),
				XmlUtil.CreateAttribute( @"DescriptionsColumnName", DescriptionsColumnName ),
				XmlUtil.CreateAttribute( @"IsOptionalColumnName", IsOptionalColumnName ),
				Item.Save( "Item" )
			);
		}

		/// <summary>
		/// Item is cloned rather than shared, and the copy is bound to the given action, not to
		/// this command's action.
		/// </summary>
		public override CatalogCommandBase Clone( CatalogCommandAction action )
		{
			return new CatalogCommandAddOrUpdateFields( action )
			{
				Item = Item.Clone(), FieldNameColumnName = FieldNameColumnName, DescriptionsColumnName = DescriptionsColumnName, IsOptionalColumnName = IsOptionalColumnName,
				UseDescriptionColumn = UseDescriptionColumn, UseIsOptionalColumn = UseIsOptionalColumn, DeleteItemFieldsNotOnList = DeleteItemFieldsNotOnList
			};
		}
	}

	/// <summary>
	/// Subclasses override only the hooks they need; the defaults add no errors and no names, and
	/// Save returns null.
	/// </summary>
	public abstract class CatalogCommandBase : IActionCommand
	{
		private CatalogCommandAction _action;

		public abstract string GetDescription();

		public abstract void GenerateDocumentation( Step step );

		public abstract CatalogCommandBase Clone( CatalogCommandAction action );

		protected CatalogCommandBase( CatalogCommandAction action )
		{
			Action = action;
		}

		public CatalogCommandAction Action
		{
			get => _action;
			set => _action = value;
		}

		public virtual void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
		{
		}

		public virtual void CollectColumnNames( List<string> refColumnNames )
		{
		}

		public virtual void CollectParameterNames( List<string> refParameterNames )
		{
		}

		public virtual void Read( XElement data )
		{
		}

		public virtual XElement Save( string name )
		{
			return null;
		}

		/// <summary>
		/// The explicit implementation lets the typed Action property coexist with the interface's
		/// ActionBase-typed member.
		/// </summary>
		ActionBase IActionCommand.Action => Action;
	}
}
