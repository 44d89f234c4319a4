/*
 * Describes one column of a semantic model table: its ids, visibility, explicit and inferred
 * types, and name. It also builds the column's qualified reference from a table name.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using Morph.CSContracts;
	using System;

	public class PowerBiColumnDescriptor
	{
		private int id;

		private int tableId;

		private bool isHidden;

		private PowerBiColumnType explicitDataType;

		private PowerBiColumnType inferredDataType;

		private string name;

		public PowerBiColumnDescriptor()
		{
			this.name = string.Empty;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public int TableId
		{
			get
			{
				return this.tableId;
			}
			set
			{
				this.tableId = value;
			}
		}

		public bool IsHidden
		{
			get
			{
				return this.isHidden;
			}
			set
			{
				this.isHidden = value;
			}
		}

		public PowerBiColumnType ExplicitDataType
		{
			get
			{
				return this.explicitDataType;
			}
			set
			{
				this.explicitDataType = value;
			}
		}

		public PowerBiColumnType InferredDataType
		{
			get
			{
				return this.inferredDataType;
			}
			set
			{
				this.inferredDataType = value;
			}
		}

		public string GetQualifiedColumnName(string tableName)
		{
			// Backslashes in the table name and closing brackets in the column name are both
			// doubled. For example, table a\b with column x]y yields \a\\b[x]]y]. A null table
			// name throws when Replace is called.
			tableName = tableName.Replace("\\", "\\\\");
			string str = this.Name.Replace("]", "]]");
			return $"{"\\"}{tableName}{"["}{str}{"]"}";
		}

		public string GetQualifiedColumnName(PowerBiTableDescriptor table)
		{
			// A null table throws here, when its Name is read.
			return this.GetQualifiedColumnName(table.Name);
		}
	}
}
