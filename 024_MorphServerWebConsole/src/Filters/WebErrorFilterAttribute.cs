/*
 * Exception filter that turns action exceptions into responses. Four exception types map to their
 * own status code, a login redirect, 404 or a cookie-scheme forbid; anything else is logged and
 * rendered with the shared error view as 500. Setting ExceptionHandled stops the exception from
 * propagating any further.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.Filters;

public class WebErrorFilterAttribute : ExceptionFilterAttribute
{
    private readonly IWebHostEnvironment _hostingEnvironment;
    private readonly IModelMetadataProvider _modelMetadataProvider;
    private readonly IEventBusPipe<WebErrorFilterAttribute> _serviceEventHelper;

    public WebErrorFilterAttribute( IWebHostEnvironment hostingEnvironment,
                                    IModelMetadataProvider modelMetadataProvider,
                                    IEventBusPipe<WebErrorFilterAttribute> serviceEventHelper )
    {
        _hostingEnvironment = hostingEnvironment;
        _modelMetadataProvider = modelMetadataProvider;
        _serviceEventHelper = serviceEventHelper;
    }

    public override void OnException( ExceptionContext context )
    {
        switch ( context.Exception )
        {
            case BadHttpRequestException badRequest:
                // A request whose body ended early is not logged; every other bad request is, and
                // all of them answer with the exception's own status code.
                if ( !BadRequestHelper.IsUnexpectedEndOfRequestContent( badRequest ) )
                {
                    LogException( context );
                }
                context.ExceptionHandled = true;
                context.Result = new StatusCodeResult( badRequest.StatusCode );
                return;

            case UnauthorizedException:
                PathString path = context.HttpContext.Request.Path;
                // Only the path is carried over, not the query: a failure on /spaces/x?tab=1
                // redirects to /account/login?returnUrl=%2Fspaces%2Fx, and the false argument
                // makes the redirect temporary.
                context.Result = new RedirectResult( "/account/login?returnUrl=" + Uri.EscapeDataString( path ), false );
                context.ExceptionHandled = true;
                return;

            case ApiNotFoundException:
                context.ExceptionHandled = true;
                context.Result = new NotFoundResult();
                return;

            case UnauthorizedAccessException:
                context.ExceptionHandled = true;
                // Forbids through the authentication scheme named "cookie", which has to be
                // registered under that exact name.
                context.Result = new ForbidResult( "cookie" );
                return;
        }

        LogException( context );

        // The view path is absolute, so it resolves whichever controller threw, and the ViewData
        // is built over the action's ModelState so the view also sees binding errors.
        var result = new ViewResult { ViewName = "~/Views/Home/Error.cshtml" };
        result.ViewData = new ViewDataDictionary( _modelMetadataProvider, context.ModelState );
        result.ViewData.Add( "ErrorMessage", context.Exception.Message );
        result.StatusCode = StatusCodes.Status500InternalServerError;

        context.Result = result;
        context.ExceptionHandled = true;
    }

    private void LogException( ExceptionContext context )
    {
        _serviceEventHelper.LogException( context.Exception,
            $"Error while handling request {context.HttpContext.Request.Method} {context.HttpContext.Request.Path}" );
    }
}
