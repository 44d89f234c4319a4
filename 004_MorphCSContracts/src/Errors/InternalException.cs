/*
 * Exception with one fixed generic message and no caller details.
 */
namespace Morph.CSContracts.Errors;

internal sealed class InternalException : Exception
{
    public InternalException() : base("Internal error.") { }
}
