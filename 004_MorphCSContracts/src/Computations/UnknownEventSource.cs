/*
 * Keeps an event source of an unrecognized kind as its raw type and detail strings.
 */
namespace Morph.CSContracts.Computations;

public sealed class UnknownEventSource : ComputationItemEventSource
{
    public UnknownEventSource ()
    {
    }

    public string SourceType { get; set; }
    
    public string SourceDetail { get; set; }
}
