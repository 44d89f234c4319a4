using System;
using System.Data;
using System.Data.Common;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// Represents a column in a database table
	/// </summary>
	public class DbColumn
	{
		/// <summary>
		/// Name of the column
		/// </summary>
		private string name = string.Empty;

		/// <summary>
		/// Data type of the column
		/// </summary>
		private DbColumnType dataType;

		/// <summary>
		/// Name of the column data type
		/// </summary>
		private string dataTypeName = string.Empty;

		/// <summary>
		/// Sets to true if the column is missing in the underlying data connection.
		/// Normally columns used in map tasks should have this attribute set to false.
		/// However there can be unexpected changes in the underlying data connection that cause
		/// a situation in which some columns are missing so that they cannot be mapped.
		/// This causes failures when such map tasks are executed. To avoid unnecessary errors and warnings,
		/// we introduced this property, which is set to false when columns are mapped, 
		/// and set to true if there are columns that cannot be mapped any more 
		/// </summary>
		private bool missing = false;

		/// <summary>
		/// Native type provided by the driver. Reported only for driver=OdbcDataConnectorBase
		/// Otherwise returns string.Empty
		/// </summary>
		private string nativeType = string.Empty;

		/// <summary>
		/// DataType keeps the enum's default value, and DataTypeName and NativeType stay empty.
		/// </summary>
		public DbColumn()
		{			
		}

		public DbColumn(string name)
		{
			Name = name;
		}

		public DbColumn(string name, DbColumnType dataType)
		{
			Name = name;
			setDataType(dataType);
			// The type name always comes from the enum member's description. With no public
			// setters, DataType and DataTypeName cannot drift apart after construction.
			setDataTypeName(dataType.GetEnumDescription());
		}

		public DbColumn(string name, DbColumnType dataType, string nativeType)
			: this(name, dataType)
		{
			// NativeType holds the raw type string reported by the schema source, e.g. "varchar",
			// next to the mapped DataType.
			setNativeType(nativeType);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		public DbColumnType DataType
		{
			get { return dataType; }
		}

		private void setDataType(DbColumnType type)
		{
			dataType = type;
		}

		public string DataTypeName
		{
			get { return dataTypeName; }
		}

		private void setDataTypeName(string typeName)
		{
			dataTypeName = typeName;
		}

		/// <summary>
		/// An indicator that column is missing
		/// </summary>
		public bool IsMissing
		{
			get { return missing; }
			set { missing = value; }
		}

		public string NativeType
		{
			get { return nativeType; }
		}

		private void setNativeType(string nativeType)
		{
			this.nativeType = nativeType;
		}

		/// <summary>
		/// Returns the name of a column with '<missing> ' prefix if it is missing in the data connection
		/// </summary>
		public string DisplayName
		{
			get { return ContractsUtil.FormatAsMissing(Name, IsMissing); }
		}

		public override string ToString()
		{
			return Name;
		}

		public DbColumn WithDbDataType(DbColumnType newType)
		{
			// Name and NativeType carry over and DataTypeName is recomputed for the new type.
			// IsMissing is not copied, so the new column starts as not missing.
			return new DbColumn(Name, newType, NativeType);
		}

		public static string CanonzieDataTypeName(string typeName)
		{
			// Trims and upper-cases using the current culture, e.g. " varchar(50) " becomes
			// "VARCHAR(50)". A null typeName throws NullReferenceException.
			return typeName.Trim().ToUpper();
		}

		/// <summary>
		/// Creates a DbColumn from row provided by 
		/// <see cref="DbConnection.GetSchema()"/> functions.
		/// </summary>
		/// <param name="row">Data row that describes a schema column.</param>
		/// <param name="dialect">SQL Dialect of schema provider.</param>
		/// <param name="nameOrdinal">Index of a property with column name.</param>
		/// <param name="typeOrdinal">Index of a property with column type.</param>
		/// <param name="sizeOrdinal">Index of a property with column precision.</param>
		public static DbColumn FromDataRow(DataRow row, CSContracts.Database.SqlDialects.ISqlDialect dialect, int nameOrdinal, int typeOrdinal, int? sizeOrdinal = null)
		{
			// The size goes to the dialect only when an ordinal is given and the cell is not
			// DBNull. The raw type string is kept as NativeType.
			var dataType = row[typeOrdinal].ToString();
			var type = sizeOrdinal != null && !row.IsNull(sizeOrdinal.Value) ?
					dialect.GetColumnType(dataType, row[sizeOrdinal.Value].ToString()) :
					dialect.GetColumnType(dataType);
			return new DbColumn(row[nameOrdinal].ToString(), type, dataType);
		}

		/// <summary>
		/// Creates a DbColumn from row provided by 
		/// <see cref="DbConnection.GetSchema()"/> functions.
		/// </summary>
		/// <param name="reader">Data row that describes a schema column.</param>
		/// <param name="dialect">SQL Dialect of schema provider.</param>
		/// <param name="nameOrdinal">Index of a property with column name.</param>
		/// <param name="typeOrdinal">Index of a property with column type.</param>
		/// <param name="sizeOrdinal">Index of a property with column precision.</param>
		public static DbColumn FromDataReader(DbDataReader reader, CSContracts.Database.SqlDialects.ISqlDialect dialect, int nameOrdinal, int typeOrdinal, int? sizeOrdinal = null)
		{
			// GetString throws when the name or type cell is DBNull. The size cell can hold any
			// type and is passed on through ToString, e.g. 50 becomes "50".
			var dataType = reader.GetString(typeOrdinal);
			var type = sizeOrdinal != null && !reader.IsDBNull(sizeOrdinal.Value) ?
					dialect.GetColumnType(dataType, reader.GetValue(sizeOrdinal.Value).ToString()) :
					dialect.GetColumnType(dataType);
			return new DbColumn(reader.GetString(nameOrdinal), type, dataType);
		}
	}
}
