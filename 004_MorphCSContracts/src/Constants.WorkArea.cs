namespace Morph.CSContracts
{
    /// <summary>
    /// The texts of the desktop work area (010 Morph.Workflow.WorkArea.WorkAreaControl): the default names of new
    /// tables, the labels of its group dialogs, its clipboard formats and the XML element its copied actions stand
    /// under, the openings of its error messages, and the templates of its log entries (one placeholder for each
    /// value the work area logs with them).
    /// </summary>
    public static partial class Constants
    {
        public const string NewTableName = "Table";
        public const string NewLoadActionName = "Load";
        public const string NewSandboxActionName = "Sandbox";

        public const string DialogTitleGroupName = "Group name";
        public const string LabelGroupName = "Name of the group:";
        public const string LabelNewGroupName = "Name of the new group:";
        public const string ButtonOK = "OK";
        public const string MessageBoxTitleMoveToGroup = "Move to group";
        public const string CommandMoveGroup = "Move";
        public const string CommandMoveToNewModel = "Move to a new group";
        public const string DeriveTable = "Derive table";
        public const string MessageShowingLastCalculatedAction = "The table shows the output of the last calculated action.";

        /// <summary>The resource keys of the border brushes the work area splitter takes (the accent while the pointer is over the side bar expander).</summary>
        public const string BrushControlBorderName = "ControlBorderBrush";
        public const string BrushControlBorderAccentName = "ControlBorderAccentBrush";

        public const string PasteDataFormatOne = "Morph.Table";
        public const string PasteDataFormatMany = "Morph.Actions";
        public const string ActionsLabel = "Actions";

        public const string MessageBoxTemplateErrorCopyingTable = "Copying failed: ";
        public const string MessageBoxTemplateErrorPastingTable = "Pasting the table failed: ";
        public const string MessageBoxTemplatePastingActions = "Pasting the actions failed: ";
        public const string MessageBoxTemplatePastingActionsToNewTable = "Pasting the actions into a new table failed: ";
        public const string MessageBoxMessagePasteDeriveAction = "A derive action cannot be pasted.";
        public const string MessageBoxMessagePasteSandboxAction = "A sandbox action cannot be pasted.";

        public const string LogStartRunUpToAction = "Run up to action {Action} in module {Module}";
        public const string LogStartRenameTable = "Renaming table {OldName} to {NewName} in module {Module}";
        public const string LogFailedRenameTable = "Renaming the table failed";
        public const string LogStartAddingTable = "Adding table {Table} to group {Group} in module {Module}";
        public const string LogStartRemoveTable = "Removing table {Table} of group {Group} in module {Module}";
        public const string LogStartSendToSandbox = "Sending action {Action} of table {Table} to sandbox {Sandbox} in module {Module}";
        public const string LogStartSendToSandbox1 = "Sending table {Table} to a sandbox in module {Module}";
        public const string LogStartCollapseSandbox = "Collapsing sandbox {Table} in module {Module}";
        public const string LogStartAddToModule = "Adding to module {Module}";
        public const string LogStartMoveTableToGroup = "Moving table {Table} from group {Group} to group {NewGroup} in module {Module}";
        public const string LogStartRemoveDown = "Removing the actions of table {Table} from action {Action} down in module {Module}";
        public const string LogStartSplitActions = "Splitting table {Table} into {NewTable} at {Index} (action {Action}) in module {Module}";
        public const string LogStartMergeActions = "Merging into table {Target} the actions of table {Table} in module {Module}";
        public const string LogStartRemoveAnnotations = "Removing the annotations of {Count} actions";
        public const string LogEnableDisable = "Setting {State} on action {Action} of table {Table} in module {Module}";
        public const string LogResultTableRemoved = "Result table {Table} removed in module {Module}";
        public const string LogSetResultTable = "Setting the result table of module {Module} to {Table}";
        public const string LogCopyingTable = "Copying the table failed";
        public const string LogPastingTableToWorkspace = "Pasting table {Table} into group {Group} in module {Module}";
        public const string LogPasteTableNotWorking = "Pasting failed";
        public const string LogCopyingActions = "Copying the actions failed";
        public const string LogEntereingAnalysisMode = "Entering analysis mode";
        public const string LogSwitchingFromAnalysisMode = "Leaving analysis mode";
        public const string LogEnterDiagramMode = "Entering the diagram of module {Module}";
        public const string LogSwitchFromDiagramMode = "Leaving the diagram of module {Module}";
        public const string LogEnterExtensionsMode = "Entering the extensions of module {Module}";
        public const string LogSwitchFromExtensionsMode = "Leaving the extensions of module {Module}";
    }
}
