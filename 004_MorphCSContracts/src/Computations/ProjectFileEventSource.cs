/*
 * Marks a computation event as coming from a project file, given both by its path and by the
 * Project object.
 */
namespace Morph.CSContracts.Computations;

public class ProjectFileEventSource : ComputationItemEventSource
{
    public ProjectFileEventSource ()
    {
    }

    public string ProjectPath { get; set;  }
    
    public Project Project { get; set;  }
}
