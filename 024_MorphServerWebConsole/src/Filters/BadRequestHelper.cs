/*
 * Reads the Reason property of a BadHttpRequestException by reflection, including non-public
 * members, and compares it ordinally with UnexpectedEndOfRequestContent. A missing property or a
 * null value yields false.
 */
namespace Morph.Server.WebConsole.Filters;

internal static class BadRequestHelper
{
    private const string UnexpectedEndOfRequestContentReason = "UnexpectedEndOfRequestContent";
    internal static bool IsUnexpectedEndOfRequestContent(BadHttpRequestException ex)
        => string.Equals(ex.GetType().GetProperty("Reason", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(ex)?.ToString(), UnexpectedEndOfRequestContentReason, StringComparison.Ordinal);
}
