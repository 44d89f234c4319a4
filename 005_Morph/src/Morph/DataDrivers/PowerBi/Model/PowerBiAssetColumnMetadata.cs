/*
 * Reduces a table descriptor and a column descriptor to the column's qualified name and its
 * explicit data type. Both arguments are required, and the inferred type is ignored.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.CSContracts;
	using System;

	public sealed class PowerBiAssetColumnMetadata
	{
		private PowerBiColumnType dataType;

		private string qualifiedName = string.Empty;

		public PowerBiAssetColumnMetadata(PowerBiTableDescriptor table, PowerBiColumnDescriptor column)
		{
			if (table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}
			if (column == null)
			{
				throw new ArgumentNullException(nameof(column));
			}
			// For table Sales and column Amount this stores \Sales[Amount], with a single leading
			// backslash.
			this.QualifiedName = column.GetQualifiedColumnName(table);
			this.DataType = column.ExplicitDataType;
		}

		public PowerBiColumnType DataType
		{
			get
			{
				return this.dataType;
			}
			set
			{
				this.dataType = value;
			}
		}

		public string QualifiedName
		{
			get
			{
				return this.qualifiedName;
			}
			set
			{
				this.qualifiedName = value;
			}
		}
	}
}
