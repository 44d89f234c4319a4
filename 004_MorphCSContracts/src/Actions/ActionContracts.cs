namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property labels, messages, description texts and column names of the status, subtotal, subfield,
    /// synchronize and system information steps. SynchronizeTableName is an XML attribute name (the second
    /// table's name is saved and read under it).
    /// </summary>
    public static class ActionContracts
    {
        // StatusAction: property labels.
        public const string StatusTextDisplayName = "Status text";
        public const string StatusExprDisplayName = "Expression";
        public const string StatusColumnNameDisplayName = "Column";
        public const string StatusRowNumberDisplayName = "Row number";

        // StatusAction: description and documentation texts.
        public const string StatusTextText = "Set status text \"";
        public const string StatusText2Text = "\"";
        public const string StatusExprText = "Set status text calculated by an expression";
        public const string StatusColumnText = "Set status text from a cell value";
        public const string StatusExprDocText = "Set status text calculated by the following expression:";
        public const string StatusTextColText = "Set status text from the value in column ";
        public const string StatusTextCol2Text = ",";
        public const string StatusText4Text = " row ";
        public const string StatusText5Text = " the row whose number is in column ";
        public const string StatusText3Text = ".";
        /// <summary>
        /// The text before the column name when the row number is the first value of a column.
        /// </summary>
        public const string StatusCellText = "the number in the first value of ";
        public const string StatusNotification = " Also show a notification.";

        // SubtotalAction and SubfieldAction: property labels and messages.
        public const string SubtotalNewColumnNameDisplayName = "New column name";
        public const string SubtotalTargetColumnNameDisplayName = "Subtotal column";
        public const string NewColumnNameDisplayName = "New column name";
        public const string SubtotalGroupColumnsEmptyList = "No columns to group by are specified.";
        public const string SubfieldColumnName = "Column";

        // SynchronizeAction: the second table.
        public const string SynchronizeTableName = "SynchronizeTableName";
        public const string SynchronizeTableNameDisplayName = "Table to synchronize with";

        // SystemInformationAction: the names of the columns it adds.
        public const string SystemInformationWindowsAccountColumn = "Windows account";
        public const string SystemInformationWindowsIdentityColumn = "Windows identity";
        public const string SystemInformationFreeRamColumn = "Free RAM, MB";
        public const string SystemInformationMachineNameColumn = "Machine name";
        public const string SystemInformationUtcOffsetColumn = "UTC offset";
        public const string SystemInformationTemporaryDirectoryColumn = "Temporary folder";
    }
}
