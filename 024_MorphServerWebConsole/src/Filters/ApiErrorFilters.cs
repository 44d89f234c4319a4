/*
 * Turns file-system exceptions thrown by controller actions into HTTP error responses.
 * ApiFileOpsErrorFilterAttribute flattens an AggregateException into its inner exceptions and maps
 * the first recognised one to a not-found, precondition-failed or forbidden result. It then logs
 * the original exception and marks it handled. Exceptions it does not recognise are left unhandled
 * for other filters. ApiErrorHandlingConfigurationAttribute only carries settings and has no
 * behaviour of its own.
 */
using Morph.AgentContracts.Faults;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Helper;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Morph.Server.WebConsole.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ApiErrorHandlingConfigurationAttribute : ActionFilterAttribute
    {
        public string? ErrorPreamble { get; set; }


        public ApiErrorLogPolicy? LogPolicy { get; set; }

        public Type? ExceptionHandlerType { get; set; }
    }

    /// <summary>
    /// The event bus pipe comes in through the constructor, so the attribute has to be created with
    /// dependency injection rather than placed bare on an action.
    /// </summary>
    public class ApiFileOpsErrorFilterAttribute : ExceptionFilterAttribute
    {
        private readonly IEventBusPipe<ApiFileOpsErrorFilterAttribute> _eventbusPipe;

        public ApiFileOpsErrorFilterAttribute(IEventBusPipe<ApiFileOpsErrorFilterAttribute> eventbusPipe)
        {
            _eventbusPipe = eventbusPipe;
        }

        public override void OnException(ExceptionContext context)
        {
            // The first inner exception that matches decides the response. For example, an
            // aggregate of an IOException and a FileNotFoundException yields "File not found".
            foreach (var ex in CollectExceptions(context.Exception))
            {
                if (TryHandleException(ex, out var result))
                {
                    // The whole original exception is logged, aggregate or not, rather than the
                    // inner exception that matched.
                    _eventbusPipe.LogException(context.Exception, $"Error while handling file operation request {context.HttpContext.Request.Method} {context.HttpContext.Request.Path}");
                    context.ExceptionHandled = true;
                    context.Result = result;
                    return;
                }
            }
        }

        private static bool TryHandleException(Exception ex, out ObjectResult result)
        {
            switch (ex)
            {
                case DirectoryNotFoundException _:
                    result = ErrorResponseBuilder.NotFound("Directory not found");
                    return true;
                case FileNotFoundException _:
                    result = ErrorResponseBuilder.NotFound("File not found");
                    return true;
                case FileExistsException _:
                    result = ErrorResponseBuilder.PreconditionFailed("File already exists");
                    return true;
                case FileModifiedException _:
                    result = ErrorResponseBuilder.PreconditionFailed("File was modified by another process");
                    return true;
                case UnauthorizedAccessException _:
                    result = ErrorResponseBuilder.Forbidden("Access to this file is denied");
                    return true;
                default:
                    // A null result with false tells OnException to try the next exception. If
                    // none match, context.Result stays untouched.
                    result = null;
                    return false;
            }
        }

        private static IEnumerable<Exception> CollectExceptions(Exception ex)
        {
            // Flatten pulls up exceptions nested in inner aggregates so they are checked too. A
            // plain exception becomes a one-element sequence.
            return ex is AggregateException agg
                ? agg.Flatten().InnerExceptions
                : new[] { ex };
        }
    }
}
