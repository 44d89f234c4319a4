/*
 * Exposes a computation's finish time as a nullable timestamp.
 */
namespace Morph.CSContracts.Computations
{
    public interface IComputationStateWithFinishTime
    {
        DateTime? FinishTimestamp { get; }
    }
}
