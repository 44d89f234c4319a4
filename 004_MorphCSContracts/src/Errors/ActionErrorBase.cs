using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors;

/// <summary>
/// Base of the errors that concern an action as a whole rather than one of its property values; the
/// documentation of a table does not count them when it marks a step invalid.
/// </summary>
public abstract class ActionErrorBase : Error
{
    protected ActionErrorBase(string message)
        : base(message)
    {
    }

    protected ActionErrorBase(string message, Location? location)
        : base(message, location)
    {
    }
}
