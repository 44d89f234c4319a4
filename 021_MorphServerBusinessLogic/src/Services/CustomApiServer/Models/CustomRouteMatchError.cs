/*
 * Describes each way matching an HTTP request to a configured route can fail, as nested case
 * classes under one abstract base. Every case carries the data its failure needs and, when
 * executed, looks up the ICustomRouteMatchHandler registered for its own type in the request
 * context's services and hands itself over, so that handler builds the actual response.
 * ApiEndpointDefinition exposes the route's definition for reference: None where no single route
 * applies, the given option for MethodNotFound, and the supplied definition for MethodNotAllowed
 * and MethodNotConfigured.
 */
using System;
using System.Reflection.Metadata.Ecma335;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Microsoft.Extensions.DependencyInjection;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

/// <summary>
/// Ошибка матчинга роута и http-запроса.
/// </summary>
public abstract class CustomRouteMatchError : ICanExecuteMatchResultAsync
{
  /// <summary>
  /// Описание роута, только как справочная информация
  /// </summary>
  public abstract FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition { get; }

  /// <summary>
  /// Implemented by each case; the returned task comes straight from the matching handler, and
  /// GetRequiredService throws InvalidOperationException when no handler for that case type is
  /// registered.
  /// </summary>
  public abstract Task<IApiServerActionResult> ExecuteMatchResultAsync(
    ApiServerContext context, 
    CancellationToken cancellationToken);

  /// <summary>
  /// Конфигурация роута обнаружила несколько кандидатов,
  /// ни один из которых не имел наивысший приоритет.
  /// </summary>
  public sealed class FoundMultipleEndpoints: CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {  
    /// <summary>
    /// Найденные кандидаты.
    /// </summary>
    public ApiServerEndpointMatch[] CustomRouteMatches { get; }
                                                                         
    public FoundMultipleEndpoints (
      ApiServerEndpointMatch[] customRouteMatches)
    {
      // Null is rejected, but an empty array is accepted as is.
      CustomRouteMatches = customRouteMatches ?? throw new ArgumentNullException(nameof(customRouteMatches));
    } 

    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {
      //Не подтверждено в полной мере, т.к. этого случая вряд ли можно добиться
      //при текущей реализации.
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<FoundMultipleEndpoints>>();
      // No definition is attached because no single candidate won; the handler reaches the
      // candidates through CustomRouteMatches.
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
      }

    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition 
      => FSharpOption<ApiServerEndpointDefinition>.None;
  }  
  
  /// <summary>
  /// Роут не найден. 
  /// </summary>
  public sealed class EndpointNotFound: CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {  
    /// <summary>
    /// Carries no data beyond its type, and its ApiEndpointDefinition is always None.
    /// </summary>
    public EndpointNotFound()
    {
    } 

    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<EndpointNotFound>>();
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
    }

    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition
      => FSharpOption<ApiServerEndpointDefinition>.None;
  }
  
  
  
  /// <summary>
  /// В данном роуте нет метода.
  /// </summary>
  public sealed class MethodNotFound : CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {
    public string HttpMethod { get; }

    private readonly FSharpOption<ApiServerEndpointDefinition> _apiEndpointDefinition;

    /// <summary>
    /// httpMethod must not be null, while the definition option is stored unchecked and may be
    /// None.
    /// </summary>
    public MethodNotFound(string httpMethod, FSharpOption<ApiServerEndpointDefinition> apiEndpointDefinition)
    {
      HttpMethod = httpMethod ?? throw new ArgumentNullException(nameof(httpMethod));
      _apiEndpointDefinition = apiEndpointDefinition;
    }
    
    
    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<MethodNotFound>>();
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
    }

    /// <summary>
    /// Returns the option exactly as it was passed to the constructor.
    /// </summary>
    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition
      => _apiEndpointDefinition;

  }
  
  
  
    
  /// <summary>
  /// Метод не разрешен.
  /// </summary>
  public sealed class MethodNotAllowed : CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {
    /// <summary>
    /// HttpRequestMethod is the method the request used; AllowedMethods is kept as the same array
    /// instance the caller passed in.
    /// </summary>
    public string HttpRequestMethod { get; }
    public string[] AllowedMethods { get; }
    
    private readonly ApiServerEndpointDefinition _apiEndpointDefinition;
    /// <summary>
    /// The non-null definition converts implicitly to Some, so this case always reports a
    /// definition.
    /// </summary>
    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition => _apiEndpointDefinition;

    
    public MethodNotAllowed(
      string httpRequestMethod, 
      string[] allowedMethods,
      ApiServerEndpointDefinition apiEndpointDefinition)
    {
      // The definition is checked first, so when several arguments are null the exception names
      // apiEndpointDefinition.
      _apiEndpointDefinition = apiEndpointDefinition ?? throw new ArgumentNullException(nameof(apiEndpointDefinition));
      HttpRequestMethod = httpRequestMethod ?? throw new ArgumentNullException(nameof(httpRequestMethod));
      AllowedMethods = allowedMethods ?? throw new ArgumentNullException(nameof(allowedMethods));
    }

    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<MethodNotAllowed>>();
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
    }
  }

  
  /// <summary>
  /// Like MethodNotAllowed it always carries a definition, but records neither the request method
  /// nor a list of allowed methods.
  /// </summary>
  public sealed class MethodNotConfigured : CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {
    private readonly ApiServerEndpointDefinition _apiEndpointDefinition;
    public MethodNotConfigured(ApiServerEndpointDefinition apiEndpointDefinition)
    {
      _apiEndpointDefinition = apiEndpointDefinition ?? throw new ArgumentNullException(nameof(apiEndpointDefinition));
    }
    
    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {      
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<MethodNotConfigured>>();
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
    }

    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition 
      => _apiEndpointDefinition;
  }


  /// <summary>
  /// Сервер настроен на работу в другом режиме.
  /// </summary>
  public sealed class NotSupportedMode : CustomRouteMatchError,
    ICanExecuteMatchResultAsync
  {
    public string Reason { get; }
    public NotSupportedMode(string reason)
    {
      // Reason is required and passed unchanged to the handler along with this instance.
      Reason = reason ?? throw new ArgumentNullException(nameof(reason));
    }
    
    public override Task<IApiServerActionResult> ExecuteMatchResultAsync(
      ApiServerContext context, CancellationToken cancellationToken)
    {
      var routeMatchHandler = context.Services.GetRequiredService<ICustomRouteMatchHandler<NotSupportedMode>>();
      return routeMatchHandler.HandleEndpointMatch(context, this, cancellationToken);
    }

    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition 
      => FSharpOption<ApiServerEndpointDefinition>.None;
  }
}
