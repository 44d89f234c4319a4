

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationItemEventSource base class and
/// represents the default event source for messages logged in Morph.
/// </summary>
public class SystemEventSource
    : ComputationItemEventSource
{
    /// <summary>
    /// An empty constructor; any behaviour comes from ComputationItemEventSource.
    /// </summary>
    public SystemEventSource()
    {
    }
}
