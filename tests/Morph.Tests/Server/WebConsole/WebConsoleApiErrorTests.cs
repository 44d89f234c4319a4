using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.Dto;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The API error filter the started server registers answers an action's exception with the error response of its kind.
public class WebConsoleApiErrorTests
{
    private static ObjectResult Answer(IServiceProvider services, Exception exception, params ApiErrorHandlingConfigurationAttribute[] configurations)
    {
        using var scope = services.CreateScope();
        var filter = scope.ServiceProvider.GetRequiredService<ApiErrorFilterAttribute>();
        var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        var descriptor = new ActionDescriptor { FilterDescriptors = configurations.Select(x => new FilterDescriptor(x, FilterScope.Controller)).ToList() };
        var actionContext = new ActionContext(httpContext, new RouteData(), descriptor);
        var context = new ExceptionContext(actionContext, new List<IFilterMetadata>()) { Exception = exception };
        filter.OnException(context);
        Assert.True(context.ExceptionHandled);
        return (ObjectResult)context.Result;
    }

    [Fact]
    public void An_api_exception_is_answered_with_its_status_and_error_code()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        var services = factory.Services;

        var notFound = Answer(services, new ApiNotFoundException("No such task"));
        Assert.Equal(404, notFound.StatusCode);
        Assert.Equal(ReadableErrorTopCode.NotFound, ((ErrorResponseBuilder.ErrorResponse)notFound.Value).error.code);
        Assert.Equal("No such task", ((ErrorResponseBuilder.ErrorResponse)notFound.Value).error.message);

        var invalid = Answer(services, new DataValidationError("connectorName", "Connector name cannot be empty"));
        Assert.Equal(400, invalid.StatusCode);
        var fields = (ErrorResponseBuilder.FieldErrorsInnerError)((ErrorResponseBuilder.ErrorResponse)invalid.Value).error.innererror;
        Assert.Equal("Connector name cannot be empty", fields.fields["connectorName"]);

        Assert.Equal(401, Answer(services, new UnauthorizedException("Wrong credentials")).StatusCode);
        Assert.Equal(500, Answer(services, new InvalidOperationException("boom")).StatusCode);

        // SpaceDataCatalogApiController names the handler on the controller and a preamble on an action.
        var missing = Answer(services, new KeyNotFoundException("No such asset"),
            new ApiErrorHandlingConfigurationAttribute { ErrorPreamble = "Catalog error", ExceptionHandlerType = typeof(Morph.Server.WebConsole.ApiExceptionHandlers.ExtendedApiErrorExceptionHandler) },
            new ApiErrorHandlingConfigurationAttribute { ErrorPreamble = "Evaluating asset failed." });
        Assert.Equal(404, missing.StatusCode);
        Assert.Equal("Evaluating asset failed. No such asset", ((ErrorResponseBuilder.ErrorResponse)missing.Value).error.message);
    }
}
