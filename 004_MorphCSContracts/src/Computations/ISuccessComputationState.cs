namespace Morph.CSContracts.Computations
{
    /// <summary>
    /// Marks the terminal states of a computation that finished successfully (dataset, scalar,
    /// empty and local results), as against failed, cancelled or unfinished ones.
    /// </summary>
    public interface ISuccessComputationState
    {
    }
}
