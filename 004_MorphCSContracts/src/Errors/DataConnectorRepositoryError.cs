/*
 * Carries a data connector repository failure with a message and no location.
 */
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors;

public class DataConnectorRepositoryError : Error
{
    public DataConnectorRepositoryError(string message) : base(
        message)
    {
    }
}
