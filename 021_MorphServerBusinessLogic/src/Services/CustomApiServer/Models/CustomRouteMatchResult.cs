using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

/// <summary>
/// Результат матчинга роутинга.
/// </summary>
public abstract class CustomRouteMatchResult
{
  /// <summary>
  /// Описание роута, только как справочная информация.
  /// Может быть пустой.
  /// </summary>
  public abstract FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition { get; }
  
  /// <summary>
  /// Сопоставлен только один роут.
  /// </summary>
  public sealed class FoundSingleEndpoint: CustomRouteMatchResult
  {
    public ApiServerRoutedEndpoint Endpoint { get; }

    public FoundSingleEndpoint(ApiServerRoutedEndpoint endpoint)
    {
      Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
    }
    
    /// <summary>
    /// Passes on whatever the routed endpoint reports, including None.
    /// </summary>
    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition => Endpoint.EndpointDefinition; 
 
  }
  
  
  /// <summary>
  /// Найден роут для предварительной проверки request-а.
  /// </summary>
  public sealed class PreflightValidation: CustomRouteMatchResult
  { 
    /// <summary>
    /// A preflight match reports no route definition.
    /// </summary>
    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition =>
      FSharpOption<ApiServerEndpointDefinition>.None;
  }
  
  /// <summary>
  /// Ошибка, произошедшая при матчинге роута и http-запроса.
  /// </summary>

  public sealed class MatchError : CustomRouteMatchResult
  {
    public CustomRouteMatchError RouteMatchError { get; }

    public MatchError(CustomRouteMatchError routeMatchError)
    {
      // Null is not rejected here. With a null error, reading ApiEndpointDefinition throws
      // NullReferenceException.
      RouteMatchError = routeMatchError;
    }

    public override FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition 
      => RouteMatchError.ApiEndpointDefinition;
  }
  
    
}
