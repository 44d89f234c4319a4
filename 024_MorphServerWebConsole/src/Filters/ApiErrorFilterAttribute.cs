using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;

namespace Morph.Server.WebConsole.Filters;

/// <summary>
/// Turns an exception of an API action into an error response. The action's and its controller's
/// <see cref="ApiErrorHandlingConfigurationAttribute"/> give the preamble, the log policy and the
/// handler type (the action's where it sets one); without a handler type the default handler answers.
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
        // Each setting comes from the attribute nearest to the action (the last in scope order) that sets it:
        // an action names its own preamble and keeps its controller's handler type.
        var configurationAttributes = context.ActionDescriptor.FilterDescriptors
            .Select(x => x.Filter)
            .OfType<ApiErrorHandlingConfigurationAttribute>()
            .Reverse()
            .ToList();

        var configuration = configurationAttributes.Count == 0
            ? ApiErrorHandlingConfig.Default
            : new ApiErrorHandlingConfig(configurationAttributes.Select(x => x.ErrorPreamble).FirstOrDefault(x => x != null),
                configurationAttributes.Select(x => x.LogPolicy).FirstOrDefault(x => x != null) ?? ApiErrorLogPolicy.Default);

        var handlerType = configurationAttributes.Select(x => x.ExceptionHandlerType).FirstOrDefault(x => x != null);
        var handler = handlerType != null
            ? context.HttpContext.RequestServices.GetService(handlerType) as IApiErrorExceptionHandler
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
