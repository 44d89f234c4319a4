using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using App.Connectors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions
{
    /// <summary>
    /// The id of one request to the custom API server (notation astr).
    /// </summary>
    [Serializable]
    public sealed class ApiTransactionId : IEquatable<ApiTransactionId>
    {
        private ApiTransactionId(string id)
        {
            this._id = id;
        }

        public string _id { get; }

        public static ApiTransactionId GenerateNew() => new ApiTransactionId(IdNotationGenerator.GenerateId(IdNotationRegistry.AstrNotation));

        public string AsString() => this._id;

        public bool Equals(ApiTransactionId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ApiTransactionId);

        public override int GetHashCode() => this._id == null ? 0 : StringComparer.Ordinal.GetHashCode(this._id);

        public override string ToString() => this._id;
    }

    /// <summary>
    /// When and how a request came: its method, its full URL, the URL segment below the API
    /// environment and its start time.
    /// </summary>
    [Serializable]
    public sealed class ApiTransactionRequest
    {
        public ApiTransactionRequest(string httpMethod, DisplayUrl displayUrl, string urlSegment, DateTime requestStartTimeUtc)
        {
            this.httpMethod = httpMethod;
            this.displayUrl = displayUrl;
            this.urlSegment = urlSegment;
            this.requestStartTimeUtc = requestStartTimeUtc;
        }

        public string httpMethod { get; }

        public DisplayUrl displayUrl { get; }

        public string urlSegment { get; }

        public DateTime requestStartTimeUtc { get; }
    }

    /// <summary>
    /// What a request carried: its headers, its query parameters and its body as text, where the
    /// body stream kept a copy.
    /// </summary>
    [Serializable]
    public sealed class ApiTransactionRequestData
    {
        public ApiTransactionRequestData(IReadOnlyDictionary<string, StringValues> headers,
            IReadOnlyDictionary<string, StringValues> queryParameters, FSharpOption<string> requestBody)
        {
            this.Headers = headers ?? new Dictionary<string, StringValues>();
            this.QueryParameters = queryParameters ?? new Dictionary<string, StringValues>();
            this.RequestBody = requestBody;
        }

        public IReadOnlyDictionary<string, StringValues> Headers { get; }

        public IReadOnlyDictionary<string, StringValues> QueryParameters { get; }

        public FSharpOption<string> RequestBody { get; }
    }

    /// <summary>
    /// One request to a space's custom API server as it is recorded for the metrics and request
    /// samples.
    /// </summary>
    [Serializable]
    public sealed class ApiServerTransaction
    {
        public ApiServerTransaction(
            ApiTransactionId apiTransactionId,
            string spaceName,
            InitiatorContext initiatorContext,
            ApiTransactionRequest apiTransactionRequest,
            ApiTransactionRequestData apiTransactionRequestData,
            ApiTransactionResultType result,
            FSharpOption<ApiServerEndpointDefinition> apiEndpointDefinition,
            FSharpOption<ODataEndpointId> odataEndpointId,
            FSharpOption<ApiHandlerBoundParametersCollection> boundParametersCollection,
            FSharpOption<RunSessionInputDataRecordsSet> runSessionInputDataRecordsSet,
            DateTime requestFinishTimeUtc)
        {
            this.ApiTransactionId = apiTransactionId;
            this.SpaceName = spaceName;
            this.InitiatorContext = initiatorContext;
            this.ApiTransactionRequest = apiTransactionRequest;
            this.ApiTransactionRequestData = apiTransactionRequestData;
            this.Result = result;
            this.ApiEndpointDefinition = apiEndpointDefinition;
            this.ODataEndpointId = odataEndpointId;
            this.BoundParametersCollection = boundParametersCollection;
            this.RunSessionInputDataRecordsSet = runSessionInputDataRecordsSet;
            this.RequestFinishTimeUtc = requestFinishTimeUtc;
        }

        public ApiTransactionId ApiTransactionId { get; }

        public string SpaceName { get; }

        public InitiatorContext InitiatorContext { get; }

        public ApiTransactionRequest ApiTransactionRequest { get; }

        public ApiTransactionRequestData ApiTransactionRequestData { get; }

        /// <summary>
        /// The kind of outcome the samples and metrics are kept by.
        /// </summary>
        public ApiTransactionResultType Result { get; }

        public FSharpOption<ApiServerEndpointDefinition> ApiEndpointDefinition { get; }

        public FSharpOption<ODataEndpointId> ODataEndpointId { get; }

        public FSharpOption<ApiHandlerBoundParametersCollection> BoundParametersCollection { get; }

        public FSharpOption<RunSessionInputDataRecordsSet> RunSessionInputDataRecordsSet { get; }

        public DateTime RequestFinishTimeUtc { get; }
    }

    /// <summary>
    /// Collects what the middleware learns about a request while it runs; Build makes the
    /// transaction record. The first result set wins (TrySetResultType); a request that set none
    /// succeeded.
    /// </summary>
    public sealed class ApiServerTransactionDetailsBuilder
    {
        private readonly string _spaceName;
        private readonly string _urlSegment;
        private readonly DateTime _requestStartTimeUtc;
        private IAdaptedHttpRequest _adaptedRequest;
        private FSharpOption<string> _requestBody = FSharpOption<string>.None;
        private ApiTransactionResult _result;
        private FSharpOption<ApiServerEndpointDefinition> _possibleEndpointDefinition = FSharpOption<ApiServerEndpointDefinition>.None;
        private FSharpOption<ODataEndpointDefinition> _possibleODataDefinition = FSharpOption<ODataEndpointDefinition>.None;
        private FSharpOption<ApiHandlerBoundParametersCollection> _boundParameters = FSharpOption<ApiHandlerBoundParametersCollection>.None;

        public ApiServerTransactionDetailsBuilder(string spaceName, string urlSegment, DateTime requestStartTimeUtc)
        {
            this._spaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            this._urlSegment = urlSegment;
            this._requestStartTimeUtc = requestStartTimeUtc;
        }

        public FSharpOption<RunSessionInputDataRecordsSet> InputSet { get; private set; } = FSharpOption<RunSessionInputDataRecordsSet>.None;

        public FSharpOption<ApiServerEndpointDefinition> PossibleEndpointDefinition => this._possibleEndpointDefinition;

        public void SetAdaptedRequest(IAdaptedHttpRequest adaptedRequest)
        {
            this._adaptedRequest = adaptedRequest ?? throw new ArgumentNullException(nameof(adaptedRequest));
        }

        public void SetRequestBody(FSharpOption<string> requestBody)
        {
            this._requestBody = requestBody;
        }

        public void SetPossibleEndpointDefinition(FSharpOption<ApiServerEndpointDefinition> definition)
        {
            this._possibleEndpointDefinition = definition;
        }

        public void SetPossibleODataDefinition(FSharpOption<ODataEndpointDefinition> definition)
        {
            this._possibleODataDefinition = definition;
        }

        public void SetInputSet(RunSessionInputDataRecordsSet inputSet)
        {
            this.InputSet = inputSet == null ? FSharpOption<RunSessionInputDataRecordsSet>.None : FSharpOption<RunSessionInputDataRecordsSet>.Some(inputSet);
        }

        public void SetBoundParametersCollection(ApiHandlerBoundParametersCollection parameters)
        {
            this._boundParameters = parameters == null ? FSharpOption<ApiHandlerBoundParametersCollection>.None : FSharpOption<ApiHandlerBoundParametersCollection>.Some(parameters);
        }

        /// <summary>
        /// Sets the result unless one is already set; true when this call set it.
        /// </summary>
        public bool TrySetResultType(ApiTransactionResult result)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (this._result != null)
            {
                return false;
            }

            this._result = result;
            return true;
        }

        /// <summary>
        /// A failed request and a failed workflow are both Failed.
        /// </summary>
        private static ApiTransactionResultType ToResultType(ApiTransactionResult result) =>
            result.IsSuccess ? ApiTransactionResultType.Succeeded
            : result.IsCancelled ? ApiTransactionResultType.Cancelled
            : result.IsSuppressed ? ApiTransactionResultType.Suppressed
            : ApiTransactionResultType.Failed;

        public ApiServerTransaction Build(InitiatorContext initiatorContext)
        {
            var request = this._adaptedRequest;
            var displayUrl = request == null
                ? new DisplayUrl(this._urlSegment)
                : new DisplayUrl(request.Scheme + "://" + request.HostString + request.PathValue);
            return new ApiServerTransaction(
                ApiTransactionId.GenerateNew(),
                this._spaceName,
                initiatorContext,
                new ApiTransactionRequest(request?.Method, displayUrl, this._urlSegment, this._requestStartTimeUtc),
                new ApiTransactionRequestData(request?.Headers.GetDictionary(), request?.Query.GetDictionary(), this._requestBody),
                ToResultType(this._result ?? ApiTransactionResult.Success),
                this._possibleEndpointDefinition,
                this._possibleODataDefinition == null
                    ? FSharpOption<ODataEndpointId>.None
                    : FSharpOption<ODataEndpointId>.Some(this._possibleODataDefinition.Value.EndpointId),
                this._boundParameters,
                this.InputSet,
                DateTime.UtcNow);
        }
    }
}
