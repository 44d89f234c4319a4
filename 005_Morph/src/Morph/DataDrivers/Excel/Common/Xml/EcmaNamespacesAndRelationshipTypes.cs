namespace Morph.DataDrivers.Excel.Common.Xml
{
	/// <summary>
	/// ECMA-376(2013) XML strings.
	/// </summary>
	public class EcmaNamespacesAndRelationshipTypes : MatchCriteria
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EcmaNamespacesAndRelationshipTypes"/> class.
		/// </summary>
		public EcmaNamespacesAndRelationshipTypes()
		{
		}

		/// <summary>
		/// Gets the shared strings table namespace.
		/// </summary>
		/// <value>
		/// The shared strings table namespace.
		/// </value>
		public string SharedStringsTableNamespace =>
			@"http://schemas.openxmlformats.org/spreadsheetml/2006/main";

		/// <summary>
		/// Gets the table namespace.
		/// </summary>
		/// <value>
		/// The table namespace.
		/// </value>
		public string TableNamespace =>
			@"http://schemas.openxmlformats.org/spreadsheetml/2006/main";

		/// <summary>
		/// Gets the shared strings table relationship.
		/// </summary>
		/// <value>
		/// The shared strings table relationship.
		/// </value>
		public string SharedStringsTableRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";

		/// <summary>
		/// Gets the worksheet relationship.
		/// </summary>
		/// <value>
		/// The worksheet relationship.
		/// </value>
		public string WorksheetRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";

		/// <summary>
		/// Gets the comments relationship.
		/// </summary>
		/// <value>
		/// The comments relationship.
		/// </value>
		public string CommentsRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";

		/// <summary>
		/// Gets the chart sheet relationship.
		/// </summary>
		/// <value>
		/// The chart sheet relationship.
		/// </value>
		public string ChartSheetRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartsheet";

		/// <summary>
		/// Gets the dialog sheet relationship.
		/// </summary>
		/// <value>
		/// The dialog sheet relationship.
		/// </value>
		public string DialogSheetRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/dialogsheet";

		/// <summary>
		/// Gets the macro sheet relationship.
		/// </summary>
		/// <value>
		/// The macro sheet relationship.
		/// </value>
		public string MacroSheetRelationship =>
			@"http://schemas.microsoft.com/office/2006/relationships/xlMacrosheet";

		/// <summary>
		/// Gets the int macro sheet relationship.
		/// </summary>
		/// <value>
		/// The int macro sheet relationship.
		/// </value>
		public string IntMacroSheetRelationship =>
			@"http://schemas.microsoft.com/office/2006/relationships/xlIntlMacrosheet";

		/// <summary>
		/// Gets the table relationship.
		/// </summary>
		public string TableRelationship =>
			@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/table";
	}
}
