using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The web tasks of the configurations store (the webTask table, one row per web task of a web space, with the
    /// columns of WebTaskRow), over the data context of a scope. The settings and the project metadata are kept as XML
    /// (WebTaskConfigurationXml), and each row is signed with the gateway local entities key of the server vault, as the
    /// web spaces are. Changes are written when the scope commits.
    /// </summary>
    [Serializable]
    public class WebTasksRepository : IWebTasksRepository
    {
        public const string Table =
            "CREATE TABLE IF NOT EXISTS webTask (webTaskId TEXT NOT NULL PRIMARY KEY, webSpaceId TEXT NOT NULL, externalWebTaskId TEXT, project TEXT, " +
            "nameNormalized TEXT NOT NULL, projectMeta TEXT, syncTag TEXT, syncDate TEXT, webTaskConfigurationXml TEXT NOT NULL, signature TEXT NOT NULL, " +
            "documentRev TEXT NOT NULL, lastUpdated TEXT NOT NULL, UNIQUE (webSpaceId, nameNormalized))";

        private const string TableName = "main.webTask";

        internal ISyncReadWriteLock @lock;
        internal object context;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;

        public WebTasksRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }

        public WebTaskEntity[] GetAllByWebSpaceId(WebSpaceId webSpaceId) =>
            this.read(() => this.rows(webSpaceId).OrderBy(item => ((IColumnHolder)item).GetColumn<string>("nameNormalized")).AsEnumerable().Select(this.map).ToArray());

        public FSharpOption<WebTaskEntity> GetById(WebSpaceId webSpaceId, WebTaskId webTaskId) =>
            this.read(() => this.single(this.find(webSpaceId, "webTaskId", webTaskId.AsString())));

        public FSharpOption<WebTaskEntity> GetByName(WebSpaceId webSpaceId, string webTaskName) =>
            this.read(() => this.single(this.find(webSpaceId, "nameNormalized", WebSpacesRepository.normalize(webTaskName))));

        public WebTaskEntity Create(CreateWebTaskDbRequest request) => this.read(() =>
        {
            var dataContext = ((IWithDataContext)((ISqlDataContext)this.context).CreateEntities(TableName)).DataContext;
            var entity = dataContext.CreateEntity(TableName);
            entity._State = EntityState.Created;
            dataContext.SubmitChangedEntity(entity);
            entity.SetColumn("webTaskId", Guid.NewGuid().ToString("D"));
            entity.SetColumn("webSpaceId", request.WebSpaceId.AsString());
            setSync(entity, request.SyncDetails);
            return this.write(entity, request.Configuration, request.Project);
        });

        public WebTaskEntity Update(UpdateWebTaskDbRequest request) => this.read(() =>
            this.write(this.find(request.WebSpaceId, "webTaskId", request.WebTaskId.AsString()) ?? throw new Exception("Web task not found"),
                request.Configuration, request.Project));

        /// <summary>None when the web space holds no such web task.</summary>
        public FSharpOption<WebTaskEntity> Delete(DropWebTaskDbRequest request) => this.read(() =>
        {
            var entity = this.find(request.WebSpaceId, "webTaskId", request.WebTaskId.AsString());
            if (entity == null)
            {
                return FSharpOption<WebTaskEntity>.None;
            }
            var dropped = this.map(entity);
            entity.Delete();
            return FSharpOption<WebTaskEntity>.Some(dropped);
        });

        public WebTaskEntity UpdateSyncStatus(UpdateWebTaskSyncDbRequest request) => this.read(() =>
        {
            var entity = this.find(request.WebSpaceId, "webTaskId", request.WebTaskId.AsString()) ?? throw new Exception("Web task not found");
            setSync(entity, request.SyncDetails);
            return this.sign(entity);
        });

        private T read<T>(Func<T> func)
        {
            this.@lock.EnterReadLock();
            try
            {
                return func();
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }

        private IQueryable<SqlEntity> rows(WebSpaceId webSpaceId)
        {
            var id = webSpaceId.AsString();
            return ((ISqlDataContext)this.context).CreateEntities(TableName).Where(item => ((IColumnHolder)item).GetColumn<string>("webSpaceId") == id);
        }

        private SqlEntity find(WebSpaceId webSpaceId, string column, string value) =>
            this.rows(webSpaceId).SingleOrDefault(item => ((IColumnHolder)item).GetColumn<string>(column) == value);

        private FSharpOption<WebTaskEntity> single(SqlEntity entity) =>
            entity == null ? FSharpOption<WebTaskEntity>.None : FSharpOption<WebTaskEntity>.Some(this.map(entity));

        /// <summary>The gateway web task a sync names (when it is a web task sync), its tag and its date.</summary>
        private static void setSync(SqlEntity entity, SyncDetails syncDetails)
        {
            var columns = (IColumnHolder)entity;
            var gatewayWebTaskId = (syncDetails as WebTaskSyncDetails)?.GatewayWebTaskId;
            columns.SetColumnOption("externalWebTaskId", gatewayWebTaskId == null ? FSharpOption<string>.None : FSharpOption<string>.Some(gatewayWebTaskId));
            columns.SetColumnOption("syncTag", syncDetails?.SyncTag == null ? FSharpOption<string>.None : FSharpOption<string>.Some(syncDetails.SyncTag.AsString()));
            columns.SetColumnOption("syncDate", syncDetails?.SyncDate);
        }

        private WebTaskEntity write(SqlEntity entity, WebTaskConfiguration configuration, WebTaskProject project)
        {
            var columns = (IColumnHolder)entity;
            entity.SetColumn("nameNormalized", WebSpacesRepository.normalize(configuration.Name));
            entity.SetColumn("webTaskConfigurationXml", WebTaskConfigurationXml.ToXml(configuration));
            columns.SetColumnOption("project", project?.ProjectPath);
            var metadata = project?.ProjectMetadata;
            columns.SetColumnOption("projectMeta", metadata == null ? FSharpOption<string>.None : FSharpOption<string>.Some(WebTaskConfigurationXml.ProjectMetadataToXml(metadata.Value)));
            return this.sign(entity);
        }

        private WebTaskEntity sign(SqlEntity entity)
        {
            entity.SetColumn("documentRev", Guid.NewGuid().ToString("N"));
            entity.SetColumn("lastUpdated", DateTime.UtcNow);
            entity.SetColumn("signature", this.signature(entity).BuildSignature());
            return this.map(entity);
        }

        private SignatureBuilder signature(SqlEntity entity)
        {
            var columns = (IColumnHolder)entity;
            return new SignatureBuilder(this.dbSignatureKeyConfiguration.GetGatewayLocalEntitiesSignatureKey())
                .AddField("webTaskId", columns.GetColumn<string>("webTaskId"))
                .AddField("webSpaceId", columns.GetColumn<string>("webSpaceId"))
                .AddField("externalWebTaskId", columns.GetColumnOption<string>("externalWebTaskId"))
                .AddField("project", columns.GetColumnOption<string>("project"))
                .AddField("nameNormalized", columns.GetColumn<string>("nameNormalized"))
                .AddField("projectMeta", columns.GetColumnOption<string>("projectMeta"))
                .AddField("syncTag", columns.GetColumnOption<string>("syncTag"))
                .AddField("webTaskConfigurationXml", columns.GetColumn<string>("webTaskConfigurationXml"))
                .AddField("documentRev", columns.GetColumn<string>("documentRev"));
        }

        internal WebTaskEntity map(SqlEntity sqldbEntity)
        {
            var columns = (IColumnHolder)sqldbEntity;
            var projectMeta = columns.GetColumnOption<string>("projectMeta");
            var syncTag = columns.GetColumnOption<string>("syncTag");
            var syncDate = columns.GetColumnOption<DateTime>("syncDate");
            var externalWebTaskId = columns.GetColumnOption<string>("externalWebTaskId");
            var syncDetails = new WebTaskSyncDetails
            {
                syncTag = syncTag == null ? null : SyncTag.FromString(syncTag.Value),
                syncDate = syncDate == null ? null : FSharpOption<DateTime>.Some(syncDate.Value.ToUniversalTime()),
                gatewayWebTaskId = externalWebTaskId?.Value,
            };
            var project = new WebTaskProject(columns.GetColumnOption<string>("project"),
                projectMeta == null ? null : FSharpOption<WebTaskProjectMetadata>.Some(WebTaskConfigurationXml.ProjectMetadataFromXml(projectMeta.Value)));
            return new WebTaskEntity(WebTaskId.FromString(columns.GetColumn<string>("webTaskId")),
                WebTaskConfigurationXml.FromXml(columns.GetColumn<string>("webTaskConfigurationXml")), project, syncDetails,
                this.signature(sqldbEntity).IsSignatureValid(columns.GetColumn<string>("signature")));
        }
    }
}
