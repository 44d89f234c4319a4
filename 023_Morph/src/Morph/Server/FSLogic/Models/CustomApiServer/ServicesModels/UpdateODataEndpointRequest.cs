using System;
using System.Collections;
using App.Connectors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// A change of an OData endpoint as the web console asks it (an F# record): the endpoint, its new name,
    /// URL path, data file, columns and state, and the row version the stored endpoint must have. Its
    /// order, equality and hash are those of App.Connectors.ODataEndpointRequestComparer.
    /// </summary>
    [Serializable]
    public sealed class UpdateODataEndpointRequest :
        IEquatable<UpdateODataEndpointRequest>,
        IStructuralEquatable,
        IComparable<UpdateODataEndpointRequest>,
        IComparable,
        IStructuralComparable,
        IUpdateEndpointRequest<ODataEndpointId>
    {
        internal ODataEndpointId endpointId;
        internal string endpointName;
        internal string urlPath;
        internal string dataFilePath;
        internal ODataColumn[] columns;
        internal CustomApiEndpointToggle state;
        internal DocumentVersionMatchCondition versionCondition;

        public UpdateODataEndpointRequest(ODataEndpointId endpointId, string endpointName, string urlPath, string dataFilePath,
            ODataColumn[] columns, CustomApiEndpointToggle state, DocumentVersionMatchCondition versionCondition)
        {
            this.endpointId = endpointId;
            this.endpointName = endpointName;
            this.urlPath = urlPath;
            this.dataFilePath = dataFilePath;
            this.columns = columns;
            this.state = state;
            this.versionCondition = versionCondition;
        }

        public ODataEndpointId Id => endpointId;
        public string EndpointName => endpointName;
        public string UrlPath => urlPath;
        public string DataFilePath => dataFilePath;
        public ODataColumn[] Columns => columns;
        public CustomApiEndpointToggle State => state;
        public DocumentVersionMatchCondition RowVersion => versionCondition;

        public int CompareTo(UpdateODataEndpointRequest obj) =>
            obj == null ? 1 : ODataEndpointRequestComparer.CompareUpdateRequests(this, obj, null);

        public int CompareTo(object obj) => CompareTo((UpdateODataEndpointRequest)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (UpdateODataEndpointRequest)obj;
            return other == null ? 1 : ODataEndpointRequestComparer.CompareUpdateRequestsWithComparer(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp) => ODataEndpointRequestComparer.HashUpdateODataEndpointRequest(comp, this, null);

        public override int GetHashCode() => GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(UpdateODataEndpointRequest obj, IEqualityComparer comp) =>
            obj != null && ODataEndpointRequestComparer.UpdateODataEndpointRequestEquals(this, obj, comp, null);

        public bool Equals(object obj, IEqualityComparer comp) => obj is UpdateODataEndpointRequest other && Equals(other, comp);

        public bool Equals(UpdateODataEndpointRequest obj) => Equals(obj, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityERComparer);

        public override bool Equals(object obj) => obj is UpdateODataEndpointRequest other && Equals(other);
    }
}
