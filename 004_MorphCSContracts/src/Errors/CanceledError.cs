/*
 * Represents cancellation as an error. Its message is the localized canceled text, set after the
 * base constructor runs with an empty message.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;

namespace Morph.CSContracts.Errors;

public class CanceledError : Error
{
    public CanceledError() : this(null)
    {
    }

    public CanceledError(Location? location) : base(string.Empty, location)
    {
        Message = Localize(nameof(Resources.Canceled));
    }
}
