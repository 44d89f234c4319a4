namespace Morph.CSContracts
{
    ///<summary>
    /// RunActionCompletedEventHandler represents the method that will handle the RunActionCompleted event when an action has been completed in AL project
    ///</summary>
    public delegate void RunActionCompletedEventHandler(
        object sender,
        RunActionCompletedEventArgs e);
}
