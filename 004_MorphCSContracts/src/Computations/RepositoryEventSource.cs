/*
 * Marks a computation event as coming from a repository, located by its path.
 */
namespace Morph.CSContracts.Computations;

public class RepositoryEventSource : ComputationItemEventSource
{
    public RepositoryEventSource ()
    {
    }

    public string RepositoryPath { get; set;  }
}
