using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Where an event of the server came from (an F# union): a task, a catalog item, an issue, an API endpoint, a
    /// file, the system itself ... The journal records it as the event's source.
    /// </summary>
    [Serializable]
    public abstract class EventSourceType
    {
        public static class Tags
        {
            public const int RegularTask = 0;
            public const int Catalog = 1;
            public const int Issue = 2;
            public const int Board = 3;
            public const int ProjectFile = 4;
            public const int System = 5;
            public const int Connector = 6;
            public const int File = 7;
            public const int Folder = 8;
            public const int Repository = 9;
            public const int GatewayEndpoint = 10;
            public const int Gateway = 11;
            public const int APIEndpoint = 12;
            public const int SqlQuery = 13;
            public const int LocalExecution = 14;
            public const int FileAction = 15;
            public const int SftpAction = 16;
            public const int MetricAsset = 17;
            public const int WebTask = 18;
            public const int ODataEndpoint = 19;
        }

        private static readonly EventSourceType _unique_System = new System();

        private EventSourceType()
        {
        }

        public abstract int Tag { get; }

        public static EventSourceType NewRegularTask(Guid id) => new RegularTask(id);
        public static EventSourceType NewCatalog(string fqn) => new Catalog(fqn);
        public static EventSourceType NewIssue(FSharpOption<string> slug) => new Issue(slug);
        public static EventSourceType NewBoard(string boardName) => new Board(boardName);
        public static EventSourceType NewProjectFile(string projectFilePath) => new ProjectFile(projectFilePath);
        public static EventSourceType NewConnector(string connectorName) => new Connector(connectorName);
        public static EventSourceType NewFile(string filePath) => new File(filePath);
        public static EventSourceType NewFolder(string folderPath) => new Folder(folderPath);
        public static EventSourceType NewRepository(string repositoryPath) => new Repository(repositoryPath);
        public static EventSourceType NewGatewayEndpoint(string endpointId) => new GatewayEndpoint(endpointId);
        public static EventSourceType NewGateway(string tenantId) => new Gateway(tenantId);
        public static EventSourceType NewAPIEndpoint(string httpMethod, ApiServerEndpointDefinition endpointDefinition) =>
            new APIEndpoint(httpMethod == null ? null : FSharpOption<string>.Some(httpMethod), endpointDefinition);
        public static EventSourceType NewSqlQuery(string querybookName, string queryName) => new SqlQuery(querybookName, queryName);
        public static EventSourceType NewMetricAsset(Guid entityId) => new MetricAsset(entityId);

        /// <summary>The source of events the server raises by itself.</summary>
        public static EventSourceType SystemDefault() => _unique_System;

        public bool IsRegularTask => this.Tag == Tags.RegularTask;
        public bool IsCatalog => this.Tag == Tags.Catalog;
        public bool IsIssue => this.Tag == Tags.Issue;
        public bool IsBoard => this.Tag == Tags.Board;
        public bool IsProjectFile => this.Tag == Tags.ProjectFile;
        public bool IsSystem => this.Tag == Tags.System;
        public bool IsConnector => this.Tag == Tags.Connector;
        public bool IsFile => this.Tag == Tags.File;
        public bool IsFolder => this.Tag == Tags.Folder;
        public bool IsRepository => this.Tag == Tags.Repository;
        public bool IsGatewayEndpoint => this.Tag == Tags.GatewayEndpoint;
        public bool IsGateway => this.Tag == Tags.Gateway;
        public bool IsAPIEndpoint => this.Tag == Tags.APIEndpoint;
        public bool IsSqlQuery => this.Tag == Tags.SqlQuery;
        public bool IsLocalExecution => this.Tag == Tags.LocalExecution;
        public bool IsFileAction => this.Tag == Tags.FileAction;
        public bool IsSftpAction => this.Tag == Tags.SftpAction;
        public bool IsMetricAsset => this.Tag == Tags.MetricAsset;
        public bool IsWebTask => this.Tag == Tags.WebTask;

        public static EventSourceType NewWebTask(WebTaskId webTaskId) => new WebTask(webTaskId);
        public static EventSourceType NewODataEndpoint(ODataEndpointDefinition endpointDefinition) => new ODataEndpoint(endpointDefinition);
        public bool IsODataEndpoint => this.Tag == Tags.ODataEndpoint;

        [Serializable]
        public sealed class RegularTask : EventSourceType
        {
            internal readonly Guid _id;
            internal RegularTask(Guid id) { this._id = id; }
            public override int Tag => Tags.RegularTask;
            public Guid id => this._id;
        }

        [Serializable]
        public sealed class Catalog : EventSourceType
        {
            internal readonly string _fqn;
            internal Catalog(string fqn) { this._fqn = fqn; }
            public override int Tag => Tags.Catalog;
            public string fqn => this._fqn;
        }

        [Serializable]
        public sealed class Issue : EventSourceType
        {
            internal readonly FSharpOption<string> _slug;
            internal Issue(FSharpOption<string> slug) { this._slug = slug; }
            public override int Tag => Tags.Issue;
            public FSharpOption<string> slug => this._slug;
        }

        [Serializable]
        public sealed class Board : EventSourceType
        {
            internal readonly string _boardName;
            internal Board(string boardName) { this._boardName = boardName; }
            public override int Tag => Tags.Board;
            public string boardName => this._boardName;
        }

        [Serializable]
        public sealed class ProjectFile : EventSourceType
        {
            internal readonly string _projectFilePath;
            internal ProjectFile(string projectFilePath) { this._projectFilePath = projectFilePath; }
            public override int Tag => Tags.ProjectFile;
            public string projectFilePath => this._projectFilePath;
        }

        [Serializable]
        public sealed class System : EventSourceType
        {
            internal System() { }
            public override int Tag => Tags.System;
        }

        [Serializable]
        public sealed class Connector : EventSourceType
        {
            internal readonly string _connectorName;
            internal Connector(string connectorName) { this._connectorName = connectorName; }
            public override int Tag => Tags.Connector;
            public string connectorName => this._connectorName;
        }

        [Serializable]
        public sealed class File : EventSourceType
        {
            internal readonly string _filePath;
            internal File(string filePath) { this._filePath = filePath; }
            public override int Tag => Tags.File;
            public string filePath => this._filePath;
        }

        [Serializable]
        public sealed class Folder : EventSourceType
        {
            internal readonly string _folderPath;
            internal Folder(string folderPath) { this._folderPath = folderPath; }
            public override int Tag => Tags.Folder;
            public string folderPath => this._folderPath;
        }

        [Serializable]
        public sealed class Repository : EventSourceType
        {
            internal readonly string _repositoryPath;
            internal Repository(string repositoryPath) { this._repositoryPath = repositoryPath; }
            public override int Tag => Tags.Repository;
            public string repositoryPath => this._repositoryPath;
        }

        [Serializable]
        public sealed class GatewayEndpoint : EventSourceType
        {
            internal readonly string _endpointId;
            internal GatewayEndpoint(string endpointId) { this._endpointId = endpointId; }
            public override int Tag => Tags.GatewayEndpoint;
            public string endpointId => this._endpointId;
        }

        [Serializable]
        public sealed class Gateway : EventSourceType
        {
            internal readonly string _tenantId;
            internal Gateway(string tenantId) { this._tenantId = tenantId; }
            public override int Tag => Tags.Gateway;
            public string tenantId => this._tenantId;
        }

        [Serializable]
        public sealed class APIEndpoint : EventSourceType
        {
            // The method of the request, None where the run had none (the journal serializer reads it so).
            internal readonly FSharpOption<string> _httpMethod;
            internal readonly ApiServerEndpointDefinition _endpointDefinition;
            internal APIEndpoint(FSharpOption<string> httpMethod, ApiServerEndpointDefinition endpointDefinition) { this._httpMethod = httpMethod; this._endpointDefinition = endpointDefinition; }
            public override int Tag => Tags.APIEndpoint;
            public string httpMethod => this._httpMethod?.Value;
            public ApiServerEndpointDefinition endpointDefinition => this._endpointDefinition;
        }

        [Serializable]
        public sealed class SqlQuery : EventSourceType
        {
            internal readonly string _querybookName;
            internal readonly string _queryName;
            internal SqlQuery(string querybookName, string queryName) { this._querybookName = querybookName; this._queryName = queryName; }
            public override int Tag => Tags.SqlQuery;
            public string querybookName => this._querybookName;
            public string queryName => this._queryName;
        }

        [Serializable]
        public sealed class LocalExecution : EventSourceType
        {
            internal LocalExecution() { }
            public override int Tag => Tags.LocalExecution;
        }

        [Serializable]
        public sealed class FileAction : EventSourceType
        {
            internal FileAction() { }
            public override int Tag => Tags.FileAction;
        }

        [Serializable]
        public sealed class SftpAction : EventSourceType
        {
            internal SftpAction() { }
            public override int Tag => Tags.SftpAction;
        }

        [Serializable]
        public sealed class MetricAsset : EventSourceType
        {
            internal readonly Guid _entityId;
            internal MetricAsset(Guid entityId) { this._entityId = entityId; }
            public override int Tag => Tags.MetricAsset;
            public Guid entityId => this._entityId;
        }

        [Serializable]
        public sealed class WebTask : EventSourceType
        {
            internal readonly WebTaskId _webTaskId;
            internal WebTask(WebTaskId webTaskId) { this._webTaskId = webTaskId; }
            public override int Tag => Tags.WebTask;
            public WebTaskId webTaskId => this._webTaskId;
        }

        /// <summary>An OData endpoint of a space's API module (the journal serializer matches it).</summary>
        [Serializable]
        public sealed class ODataEndpoint : EventSourceType
        {
            internal readonly ODataEndpointDefinition _endpointDefinition;
            internal ODataEndpoint(ODataEndpointDefinition endpointDefinition) { this._endpointDefinition = endpointDefinition; }
            public override int Tag => Tags.ODataEndpoint;
            public ODataEndpointDefinition endpointDefinition => this._endpointDefinition;
        }
    }
}
