using System;

namespace Morph.CSContracts
{
    ///<summary>
    /// RunProjectFinishedEventHandler represents the method that will handle the RunProjectFinished event when an AL project execution has completed
    ///</summary>
    public delegate void RunProjectFinishedEventHandler(
        object sender,
        EventArgs e);
}
