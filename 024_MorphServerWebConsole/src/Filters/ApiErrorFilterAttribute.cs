using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;

namespace Morph.Server.WebConsole.Filters;

/// <summary>
/// Turns an exception of an API action into an error response. The action's (or its controller's)
/// <see cref="ApiErrorHandlingConfigurationAttribute"/> gives the preamble, the log policy and the
/// handler type; without a handler type the default handler answers.
/// </summary>
public class ApiErrorFilterAttribute : ExceptionFilterAttribute
{
    private readonly IEventBusPipe<ApiErrorFilterAttribute> _eventBusPipe;
    private readonly IDefaultApiErrorExceptionHandler _defaultHandler;

    public ApiErrorFilterAttribute(IEventBusPipe<ApiErrorFilterAttribute> eventBusPipe,
        IDefaultApiErrorExceptionHandler defaultHandler)
    {
        _eventBusPipe = eventBusPipe;
        _defaultHandler = defaultHandler;
    }

    public override void OnException(ExceptionContext context)
    {
        // The attribute nearest to the action (the last in scope order) decides.
        var configurationAttribute = context.ActionDescriptor.FilterDescriptors
            .Select(x => x.Filter)
            .OfType<ApiErrorHandlingConfigurationAttribute>()
            .LastOrDefault();

        var configuration = configurationAttribute == null
            ? ApiErrorHandlingConfig.Default
            : new ApiErrorHandlingConfig(configurationAttribute.ErrorPreamble,
                configurationAttribute.LogPolicy ?? ApiErrorLogPolicy.Default);

        var handler = configurationAttribute?.ExceptionHandlerType != null
            ? context.HttpContext.RequestServices.GetService(configurationAttribute.ExceptionHandlerType) as IApiErrorExceptionHandler
            : null;
        handler ??= _defaultHandler;

        if (configuration.LogPolicy != ApiErrorLogPolicy.NoLog)
        {
            _eventBusPipe.LogException(context.Exception,
                $"Error while handling request {context.HttpContext.Request.Method} {context.HttpContext.Request.Path}");
        }

        if (handler != null && handler.TryHandleException(configuration, context, context.Exception, out var result))
        {
            context.ExceptionHandled = true;
            context.Result = result;
        }
    }
}
