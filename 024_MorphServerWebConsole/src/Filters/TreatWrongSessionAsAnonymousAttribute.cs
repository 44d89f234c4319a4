/*
 * Declares a parameterless marker attribute that may be placed only on methods.
 */
namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public class TreatWrongSessionAsAnonymousAttribute : Attribute
{
}
