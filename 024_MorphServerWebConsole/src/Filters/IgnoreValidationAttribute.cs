/*
 * Marker attribute; ModelStateValidationFilter lets invalid model state through to actions that
 * carry it.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Morph.Server.WebConsole.Filters;

[AttributeUsage( AttributeTargets.Method, AllowMultiple = false, Inherited = true )]
public sealed class IgnoreValidationAttribute : ActionFilterAttribute
{
}
