/*
 * Reports a filter value holding reserved characters, listing them run together in the message; a
 * null description reads as "Filter value".
 */
namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

public class FilterValueException
    : Exception
{
    public FilterValueException(string valueDescription = null)
        : base($"{valueDescription ?? "Filter value"} does not support special characters: {string.Join(string.Empty, RestApiHelpers.ReservedFilterChars)}")
    {
    }
}
