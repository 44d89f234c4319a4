/*
 * Holds the settings of a SharePoint list command that deletes either the rows whose IDs are
 * listed in a data flow column or all rows. The delete mode governs every other member. The column
 * name is collected, validated, read, saved and documented only in the column mode, and in
 * all-rows mode it is ignored.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("sharepointlistcommand-deleterows")]
    [ActionCapability(ActionCapability.DeleteRows)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointListCommandDeleteRows : SharePointListCommandBase
    {
        public SharePointListCommandDeleteRows(SharePointListCommandAction action)
            : base(action)
        { }

        /// <summary>
        /// Has no initializer, so a new command holds the enum's default value; Read assigns the
        /// column mode when the attribute is missing.
        /// </summary>
        private SharePointListDeleteMode _deleteMode;
        public SharePointListDeleteMode DeleteMode { get { return _deleteMode; } set { _deleteMode = value; } }

        private string _rowIdsColumnName = string.Empty;
        public string RowIdsColumnName { get { return _rowIdsColumnName; } set { _rowIdsColumnName = value; } }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // In all-rows mode no column is reported, even if a name was set earlier.
            if (DeleteMode == SharePointListDeleteMode.RowsWithIdsInColumn)
                refColumnNames.Add(RowIdsColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The column name is required only in the column mode; other modes add no errors.
            if (DeleteMode == SharePointListDeleteMode.RowsWithIdsInColumn)
                ValidationUtil.ValidateRequiredStringProperty(res, RowIdsColumnName, Resources.name_of_column_in_data_flow, false);
        }

        public override void Read(XElement data)
        {
            DeleteMode = XmlUtil.GetXAttributeEnumValue<SharePointListDeleteMode>(data, XmlAttribute.DeleteMode, SharePointListDeleteMode.RowsWithIdsInColumn);
            // In other modes the column name is not read, so an instance that is read again keeps
            // any earlier value.
            if (DeleteMode == SharePointListDeleteMode.RowsWithIdsInColumn)
                RowIdsColumnName = XmlUtil.GetXAttributeValue(data, XmlAttribute.rowIdsColumnName, true, false);
        }

        public override XElement Save(string name)
        {
            var result = new XElement(name, XmlUtil.CreateAttribute(XmlAttribute.DeleteMode, DeleteMode));
            // The column name is written only in the column mode and only when it is not empty.
            if (DeleteMode == SharePointListDeleteMode.RowsWithIdsInColumn)
                XmlUtil.AddStringAttributeIfNotEmpty(result, XmlAttribute.rowIdsColumnName, RowIdsColumnName, false);
            return result;
        }

        public override SharePointListCommandBase Clone(SharePointListCommandAction action)
        {
            // Both values are a string and an enum, so they are copied directly into the new
            // instance.
            return new SharePointListCommandDeleteRows(action) { DeleteMode = DeleteMode, RowIdsColumnName = RowIdsColumnName };
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            // A mode other than the two handled here adds nothing to the step.
            if (DeleteMode == SharePointListDeleteMode.RowsWithIdsInColumn)
                step.Description.AddText(Resources.Delete_rows_with_ids_in_column + ContractsUtil.ColumnName(RowIdsColumnName) + Resources.column_lower);
            else if (DeleteMode == SharePointListDeleteMode.AllRows)
                step.Description.AddText(Resources.Delete_all_rows_in_list);
        }
    }
}
