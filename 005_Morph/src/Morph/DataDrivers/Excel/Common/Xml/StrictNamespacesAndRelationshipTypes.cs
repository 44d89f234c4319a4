using System;

namespace Morph.DataDrivers.Excel.Common.Xml
{
	/// <summary>
	/// XML strings for ECMA-376 Strict XML.
	/// </summary>
	public class StrictNamespacesAndRelationshipTypes : MatchCriteria
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StrictNamespacesAndRelationshipTypes"/> class.
		/// </summary>
		public StrictNamespacesAndRelationshipTypes()
		{
		}

		/// <summary>
		/// Gets the shared strings table namespace.
		/// </summary>
		/// <value>
		/// The shared strings table namespace.
		/// </value>
		public string SharedStringsTableNamespace =>
			@"http://purl.oclc.org/ooxml/spreadsheetml/main";

		/// <summary>
		/// Gets the table namespace.
		/// </summary>
		public string TableNamespace =>
			@"http://purl.oclc.org/ooxml/spreadsheetml/main";

		/// <summary>
		/// Gets the shared strings table relationship.
		/// </summary>
		/// <value>
		/// The shared strings table relationship.
		/// </value>
		public string SharedStringsTableRelationship =>
			@"http://purl.oclc.org/ooxml/officeDocument/relationships/sharedStrings";

		/// <summary>
		/// Gets the worksheet relationship.
		/// </summary>
		/// <value>
		/// The worksheet relationship.
		/// </value>
		public string WorksheetRelationship =>
			@"http://purl.oclc.org/ooxml/officeDocument/relationships/worksheet";

		/// <summary>
		/// Gets the comments relationship.
		/// </summary>
		/// <value>
		/// The comments relationship.
		/// </value>
		public string CommentsRelationship =>
			@"http://purl.oclc.org/ooxml/officeDocument/relationships/comments";

		/// <summary>
		/// Gets the chart sheet relationship.
		/// </summary>
		/// <value>
		/// The chart sheet relationship.
		/// </value>
		public string ChartSheetRelationship =>
			@"http://purl.oclc.org/ooxml/officeDocument/relationships/chartsheet";

		/// <summary>
		/// Gets the dialog sheet relationship.
		/// </summary>
		/// <value>
		/// The dialog sheet relationship.
		/// </value>
		public string DialogSheetRelationship =>
			@"http://purl.oclc.org/ooxml/officeDocument/relationships/dialogsheet";

		/// <summary>
		/// Gets the macro sheet relationship.
		/// </summary>
		/// <value>
		/// The macro sheet relationship.
		/// </value>
		public string MacroSheetRelationship =>
			throw new NotSupportedException();

		/// <summary>
		/// Gets the int macro sheet relationship.
		/// </summary>
		/// <value>
		/// The int macro sheet relationship.
		/// </value>
		public string IntMacroSheetRelationship =>
			throw new NotSupportedException();

		/// <summary>
		/// Gets the table relationship.
		/// </summary>
		public string TableRelationship => @"http://purl.oclc.org/ooxml/officeDocument/relationships/table";
	}
}
