/*
 * Error for a missing table. Its message passes the name through StringUtil.LowercaseFirst before
 * inserting it into the localized text.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors
{
	public class MissingTableError : Error
	{
		public string TableName
		{
			get;
			set;
		} = string.Empty;
		public MissingTableError(string tableName)
		{
			TableName = tableName;
		}

		public override string Message
		{
			get { return string.Format(Localize(/*>alr*/"Table {0} is missing"/*lar<*/), StringUtil.LowercaseFirst(TableName)); }
		}
	}
}
