using System;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// What a computation runs for (an F# union with structural equality): a task, a catalog item (its id and item
    /// type), a project file, an API endpoint or an SQL query (its connector). The computations are counted and
    /// routed by it.
    /// </summary>
    [Serializable]
    public abstract class RunSessionSourceType : IEquatable<RunSessionSourceType>
    {
        public static class Tags
        {
            public const int RegularTask = 0;
            public const int Catalog = 1;
            public const int ProjectFile = 2;
            public const int APIEndpoint = 3;
            public const int SqlQuery = 4;
            public const int WebTask = 5;
        }

        private RunSessionSourceType()
        {
        }

        public abstract int Tag { get; }

        public static RunSessionSourceType NewRegularTask(Guid id) => new RegularTask(id);
        public static RunSessionSourceType NewCatalog(Guid id, string itemType) => new Catalog(id, itemType);
        public static RunSessionSourceType NewAPIEndpoint(ApiServerEndpointDefinition endpointDefinition) => new APIEndpoint(endpointDefinition);
        public static RunSessionSourceType NewSqlQuery(string connectorName) => new SqlQuery(connectorName);
        public static RunSessionSourceType NewWebTask(WebTaskId webTaskId) => new WebTask(webTaskId);

        public bool IsRegularTask => this.Tag == Tags.RegularTask;
        public bool IsCatalog => this.Tag == Tags.Catalog;
        public bool IsProjectFile => this.Tag == Tags.ProjectFile;
        public bool IsAPIEndpoint => this.Tag == Tags.APIEndpoint;
        public bool IsSqlQuery => this.Tag == Tags.SqlQuery;
        public bool IsWebTask => this.Tag == Tags.WebTask;

        /// <summary>
        /// A text key of the source (its kind and identity), under which the failed computations are kept.
        /// </summary>
        public string AsKeyValue => this switch
        {
            RegularTask t => "task_" + t.id.ToString("D"),
            Catalog c => "catalog_" + c.id.ToString("D") + "_" + c.itemType,
            APIEndpoint a => "apiendpoint_" + a.endpointDefinition.EndpointId,
            SqlQuery q => "sqlquery_" + q.connectorName,
            WebTask w => "webtask_" + w.webTaskId.AsString(),
            _ => "projectfile",
        };

        /// <summary>
        /// The kind of computation a source runs as.
        /// </summary>
        public ComputationType ComputationType => this.Tag switch
        {
            Tags.RegularTask => ComputationType.Task,
            Tags.Catalog => ComputationType.Catalog,
            Tags.ProjectFile => ComputationType.ProjectFile,
            Tags.APIEndpoint => ComputationType.CustomApiEndpoint,
            Tags.WebTask => ComputationType.WebTask,
            _ => ComputationType.SqlQuery,
        };

        private protected abstract object Fields { get; }

        public bool Equals(RunSessionSourceType other) => other is not null && other.Tag == this.Tag && Equals(this.Fields, other.Fields);

        public override bool Equals(object obj) => this.Equals(obj as RunSessionSourceType);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.Fields);

        [Serializable]
        public sealed class RegularTask : RunSessionSourceType
        {
            internal readonly Guid _id;
            internal RegularTask(Guid id) { this._id = id; }
            public override int Tag => Tags.RegularTask;
            public Guid id => this._id;
            private protected override object Fields => this._id;
        }

        [Serializable]
        public sealed class Catalog : RunSessionSourceType
        {
            internal readonly Guid _id;
            internal readonly string _itemType;
            internal Catalog(Guid id, string itemType) { this._id = id; this._itemType = itemType; }
            public override int Tag => Tags.Catalog;
            public Guid id => this._id;
            public string itemType => this._itemType;
            private protected override object Fields => (this._id, this._itemType);
        }

        [Serializable]
        public sealed class ProjectFile : RunSessionSourceType
        {
            internal ProjectFile() { }
            public override int Tag => Tags.ProjectFile;
            private protected override object Fields => null;
        }

        [Serializable]
        public sealed class APIEndpoint : RunSessionSourceType
        {
            internal readonly ApiServerEndpointDefinition _endpointDefinition;
            internal APIEndpoint(ApiServerEndpointDefinition endpointDefinition) { this._endpointDefinition = endpointDefinition; }
            public override int Tag => Tags.APIEndpoint;
            public ApiServerEndpointDefinition endpointDefinition => this._endpointDefinition;
            private protected override object Fields => this._endpointDefinition;
        }

        [Serializable]
        public sealed class SqlQuery : RunSessionSourceType
        {
            internal readonly string _connectorName;
            internal SqlQuery(string connectorName) { this._connectorName = connectorName; }
            public override int Tag => Tags.SqlQuery;
            public string connectorName => this._connectorName;
            private protected override object Fields => this._connectorName;
        }

        [Serializable]
        public sealed class WebTask : RunSessionSourceType
        {
            internal readonly WebTaskId _webTaskId;
            internal WebTask(WebTaskId webTaskId) { this._webTaskId = webTaskId; }
            public override int Tag => Tags.WebTask;
            public WebTaskId webTaskId => this._webTaskId;
            private protected override object Fields => this._webTaskId;
        }
    }
}
