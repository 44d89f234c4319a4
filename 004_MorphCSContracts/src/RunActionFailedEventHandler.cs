namespace Morph.CSContracts
{
    ///<summary>
    /// RunActionFailedEventHandler represents the method that will handle the ActionFailed event when an action has failed in AL project
    ///</summary>
    public delegate void RunActionFailedEventHandler(
        object sender,
        RunActionEventArgs e);
}
