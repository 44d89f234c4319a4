namespace Morph.CSContracts
{
    ///<summary>
    /// RunActionStartedEventHandler represents the method that will handle the RunActionStarted event when an action has been started in AL project
    ///</summary>
    public delegate void RunActionStartedEventHandler(
        object sender,
        RunActionEventArgs e);
}
