/*
 * Carries everything one API request needs as it passes through the server's handling steps: the
 * adapted HTTP request and response, the server space, the dependency-injection services, the
 * known API and OData endpoint collections, the transaction details builder, the disposable chain
 * and the caller's principal. The constructor rejects null for every argument except urlSegment.
 * Routing results are attached later through the virtual setters, which record what matching
 * found, and ChangeInitiatorContext may replace the initiator afterwards. Code that reads the
 * routed endpoints must allow for them still being None.
 */
using Morph.CSContracts.Disposable;
using System;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Microsoft.Extensions.DependencyInjection;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
/// <summary>
/// Обертка для http-запроса и порт для Http-ответа.
/// </summary>
public class ApiServerContext
{
  /// <summary>
  /// Replaceable only through ChangeInitiatorContext, which refuses null just as the constructor
  /// does.
  /// </summary>
  public InitiatorContext InitiatorContext { get; private set; }
  //Приходится использовать [set], чтобы не было рекурсивных зависимостей.
  public FSharpOption<ApiServerRoutedEndpoint> RoutedEndpoint { get; private set; }  
  /// <summary>
  /// Starts as None from the constructor; RoutedEndpoint is not set there, but F# represents None
  /// as null, so it also reads as None until SetRoutedEndpoint runs.
  /// </summary>
  public FSharpOption<ODataServerEndpoint> RoutedODataEndpoint { get; private set; }  
  public IAdaptedHttpRequest AdaptedHttpRequest { get; }
  public IAdaptedHttpResponse AdaptedHttpResponse { get; }
  public IServerSpace ServerSpace { get; }

  public ApiServerEnvironmentSettings EnvironmentSettings { get; }
  public ApiServerEndpointsCollection ApiServerEndpointsCollection { get; }
  public ODataEndpointsCollection ODataEndpointsCollection { get; }
  public ApiServerTransactionDetailsBuilder ApiServerTransactionDetailsBuilder { get; }
  public IDisposableChain DisposableChain { get; }
  /// <summary>
  /// Route match error cases resolve their handlers from this provider, so it needs a registration
  /// for each error type that reaches execution.
  /// </summary>
  public IServiceProvider Services { get; }
  
  public string UrlSegment { get; }
  /// <summary>
  /// Principal, привязанный к потоку управления запроса.
  /// В общем случае, это анонимый класс, привязанный к anonymous классу.
  /// </summary>
  public ClaimsPrincipal ClaimsPrincipal { get; }
  
  
  public ApiServerContext(
    InitiatorContext initiatorContext,
    IAdaptedHttpRequest adaptedHttpRequest,
    IAdaptedHttpResponse adaptedHttpResponse,
    IServerSpace serverSpace,
    ApiServerTransactionDetailsBuilder apiServerTransactionDetailsBuilder,
    IDisposableChain disposableChain,
    IServiceProvider services,
    ApiServerEnvironmentSettings apiServerEnvironmentSettings,
    ApiServerEndpointsCollection apiServerEndpointsCollection,
    ODataEndpointsCollection odataEndpointsCollection,
    string urlSegment,
    ClaimsPrincipal claimsPrincipal)
  {
    // Arguments are checked in this order, so when several are null the exception names the first
    // one here.
    InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
    AdaptedHttpRequest = adaptedHttpRequest ?? throw new ArgumentNullException(nameof(adaptedHttpRequest));
    AdaptedHttpResponse = adaptedHttpResponse ?? throw new ArgumentNullException(nameof(adaptedHttpResponse));
    ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
    ApiServerTransactionDetailsBuilder = apiServerTransactionDetailsBuilder ?? throw new ArgumentNullException(nameof(apiServerTransactionDetailsBuilder));
    
    DisposableChain = disposableChain ?? throw new ArgumentNullException(nameof(disposableChain));
    Services = services ?? throw new ArgumentNullException(nameof(services));
    EnvironmentSettings = apiServerEnvironmentSettings ?? throw new ArgumentNullException(nameof(apiServerEnvironmentSettings));
    ApiServerEndpointsCollection = apiServerEndpointsCollection ?? throw new ArgumentNullException(nameof(apiServerEndpointsCollection));
    ODataEndpointsCollection = odataEndpointsCollection ?? throw new ArgumentNullException(nameof(odataEndpointsCollection));
    // The only argument left unchecked; it may be null.
    UrlSegment = urlSegment;
    ClaimsPrincipal = claimsPrincipal ?? throw new ArgumentNullException(nameof(claimsPrincipal));

    RoutedODataEndpoint = FSharpOption<ODataServerEndpoint>.None;
  }
  /// <summary>
  /// Virtual, like the other setters, so a derived context can intercept each change.
  /// </summary>
  public virtual void ChangeInitiatorContext(InitiatorContext initiatorContext)
  {
    InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
  }

  public virtual void SetRoutedEndpoint(ApiServerRoutedEndpoint endpoint)
  {
    // Wrapped through SomeIfNotNull rather than assigned directly; each call overwrites the
    // previously recorded endpoint.
    RoutedEndpoint = endpoint.SomeIfNotNull();
  }
  
  /// <summary>
  /// Определяет тип запроса OData на маршрутзии. См. ODataMiddleware.
  /// </summary>
  public ODataRequestKind ODataRequestKind { get; private set; }

  /// <summary>
  /// Устанавливает найденный роут OData сервера. См. ODataMiddleware.
  /// </summary>
  public virtual void SetRoutedODataEndpoint(ODataServerEndpoint endpoint)
  {
    // Each call replaces the OData endpoint recorded earlier, including the None set by the
    // constructor.
    RoutedODataEndpoint = endpoint.SomeIfNotNull();
  }


  /// <summary>
  /// Устанавливает тип запроса OData на посреднике. См. ODataMiddleware.
  /// </summary>
  public virtual void SetODataRequestKind(ODataRequestKind kind)
  {
    // Until this runs, ODataRequestKind holds the enum's default value.
    ODataRequestKind = kind;
  }
  
}
