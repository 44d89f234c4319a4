using System;
using System.Collections;
using App.Connectors;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// A new API endpoint as the web console asks it: what is not given (name, URL path, handler, state) the
    /// endpoint management service fills in.
    /// </summary>
    [Serializable]
    public sealed class CreateEndpointRequest : ICreateEndpointRequest
    {
        public CreateEndpointRequest(FSharpOption<string> endpointName, FSharpOption<string> urlPath,
            FSharpOption<ApiEndpointHandlerConfiguration> handler, FSharpOption<CustomApiEndpointToggle> toggle)
        {
            this.EndpointName = endpointName;
            this.UrlPath = urlPath;
            this.Handler = handler;
            this.State = toggle;
        }

        public FSharpOption<string> EndpointName { get; }

        public FSharpOption<string> UrlPath { get; }

        public FSharpOption<ApiEndpointHandlerConfiguration> Handler { get; }

        public FSharpOption<CustomApiEndpointToggle> State { get; }
    }

    /// <summary>
    /// A change of an API endpoint (an F# record; its equality and hash are those of
    /// App.Connectors.EndpointRequestComparer). The web console sets the last flag when a patch changes only
    /// the enabled state (targetRouteUpdateProtectionsDisabled); the comparer reads it as
    /// useLifecycleEvents and the endpoint management service as stateChangeOnly: one value under the three
    /// names.
    /// </summary>
    [Serializable]
    public sealed class UpdateEndpointRequest : IEquatable<UpdateEndpointRequest>, IStructuralEquatable, IUpdateEndpointRequest<ApiEndpointId>
    {
        internal ApiEndpointId endpointId;
        internal string endpointName;
        internal string urlPath;
        internal ApiEndpointHandlerConfiguration handler;
        internal CustomApiEndpointToggle state;
        internal DocumentVersionMatchCondition versionCondition;
        internal bool useLifecycleEvents;

        public UpdateEndpointRequest(ApiEndpointId endpointId, string endpointName, string endpointPath, ApiEndpointHandlerConfiguration handler,
            CustomApiEndpointToggle toggle, DocumentVersionMatchCondition documentVersionMatchCondition, bool targetRouteUpdateProtectionsDisabled)
        {
            this.endpointId = endpointId;
            this.endpointName = endpointName;
            this.urlPath = endpointPath;
            this.handler = handler;
            this.state = toggle;
            this.versionCondition = documentVersionMatchCondition;
            this.useLifecycleEvents = targetRouteUpdateProtectionsDisabled;
        }

        internal bool stateChangeOnly => useLifecycleEvents;

        public ApiEndpointId Id => endpointId;
        public string EndpointName => endpointName;
        public string UrlPath => urlPath;
        public ApiEndpointHandlerConfiguration Handler => handler;
        public CustomApiEndpointToggle State => state;
        public DocumentVersionMatchCondition RowVersion => versionCondition;

        public int GetHashCode(IEqualityComparer comp) => EndpointRequestComparer.HashUpdateEndpointRequest(comp, this, null);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(UpdateEndpointRequest obj, IEqualityComparer comp) => EndpointRequestComparer.UpdateEndpointRequestEquals(this, obj, comp, null);

        public bool Equals(object obj, IEqualityComparer comp) => obj is UpdateEndpointRequest other && Equals(other, comp);

        public bool Equals(UpdateEndpointRequest obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public override bool Equals(object obj) => obj is UpdateEndpointRequest other && Equals(other);
    }

    /// <summary>
    /// The removal of an API endpoint, with the row version the stored endpoint must have.
    /// </summary>
    [Serializable]
    public sealed class DeleteEndpointRequest : IDeleteEndpointRequest<ApiEndpointId>
    {
        public DeleteEndpointRequest(ApiEndpointId endpointId, DocumentVersionMatchCondition documentVersionMatchCondition)
        {
            this.Id = endpointId;
            this.RowVersion = documentVersionMatchCondition;
        }

        public ApiEndpointId Id { get; }

        public DocumentVersionMatchCondition RowVersion { get; }
    }

    /// <summary>
    /// The removal of an OData endpoint, with the row version the stored endpoint must have.
    /// </summary>
    [Serializable]
    public sealed class DeleteODataEndpointRequest : IDeleteEndpointRequest<ODataEndpointId>
    {
        public DeleteODataEndpointRequest(ODataEndpointId endpointId, DocumentVersionMatchCondition documentVersionMatchCondition)
        {
            this.Id = endpointId;
            this.RowVersion = documentVersionMatchCondition;
        }

        public ODataEndpointId Id { get; }

        public DocumentVersionMatchCondition RowVersion { get; }
    }
}
