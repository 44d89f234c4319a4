namespace Morph.CSContracts
{
    /// <summary>
    /// RunProjectStatusUpdatedEventHandler represents the method that will handle the RunProjectStatusUpdated event when the AL project execution status has updated
    /// </summary>
    public delegate void RunProjectStatusUpdatedEventHandler(
        object sender,
         RunProjectStatusEventArgs e);
}
