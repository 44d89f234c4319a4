/*
 * Error subtype with no members of its own, created only through Error's parameterless
 * constructor.
 */
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors;

public class FailedInputError : Error
{
}
