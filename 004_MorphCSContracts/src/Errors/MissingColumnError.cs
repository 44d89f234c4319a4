/*
 * Error reporting a missing column, optionally naming its table. The localized message is built on
 * demand from the current property values.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors
{
	public class MissingColumnError : Error
	{
		public string TableName
		{
			get;
			set;
		} = string.Empty;
		public string ColumnName
		{
			get;
			set;
		} = string.Empty;

		public MissingColumnError(string columnName, string tableName = null)
		{
			ColumnName = columnName;
			TableName = tableName;
		}
		public override string Message
		{
			get
			{
				// tableName defaults to null, so an error created with only a column name takes
				// the second format. Null and empty are treated alike.
				if(!string.IsNullOrEmpty(TableName))
				{
					return string.Format(Localize(/*>alr*/"Column {0} is missing from table {1}"/*lar<*/), ContractsUtil.ColumnName(ColumnName), ContractsUtil.TableName(TableName));
				}
				else
				{
					return string.Format(Localize(/*>alr*/"Column {0} is missing"/*lar<*/), ContractsUtil.ColumnName(ColumnName));
				}
			}
		}

	}
}
