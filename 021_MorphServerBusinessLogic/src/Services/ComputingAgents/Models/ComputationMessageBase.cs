namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A message of the computations mailbox; the handlers are picked by its concrete type.
    /// </summary>
    public abstract class ComputationMessageBase
    {
    }
}
