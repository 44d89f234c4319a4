namespace Morph.Workflow.WorkArea
{
    /// <summary>
    /// The names of the work area's operations, as its error reports title them (Global.HandleException names the
    /// operation that failed); two are the openings of a message that the work area completes with a name.
    /// </summary>
    internal static class MessageBoxTitle
    {
        public const string ActionNotPresent = "The project has no action ";
        public const string AddingActions = "Adding actions";
        public const string AddingSandbox = "Adding a sandbox";
        public const string AddingTable = "Adding a table";
        public const string CollapsingSandbox = "Collapsing the sandbox";
        public const string CopyingTableControlOut = "Copying the table out";
        public const string DeriveTable = "Deriving a table";
        public const string DerivingFromTable = "Deriving from the table";
        public const string ErrorSplittingATable = "Splitting a table";
        public const string GoToAction = "Going to the action";
        public const string MergingActions = "Merging actions";
        public const string MovingActions = "Moving actions";
        public const string MovingActionsDown = "Moving actions down";
        public const string MovingActionsLeft = "Moving actions left";
        public const string MovingActionsRight = "Moving actions right";
        public const string MovingTableControlOut = "Moving the table out";
        public const string MustStartWithInputActionError = "The first action must be an input action in module ";
        public const string RemovingActions = "Removing actions";
        public const string RemovingAnnotations = "Removing annotations";
        public const string RemovingTable = "Removing a table";
        public const string SendingTo = "Sending to";
        public const string SendingToSandbox = "Sending to a sandbox";
    }
}
