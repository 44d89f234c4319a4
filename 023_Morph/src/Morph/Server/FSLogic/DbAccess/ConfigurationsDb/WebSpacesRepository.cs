using System;
using System.Linq;
using System.Xml.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The web spaces of the configurations store (the webSpace table, one row per web space, with the columns of
    /// WebSpaceRow), over the data context of a scope. The settings are kept as XML, and each row is signed with the
    /// gateway local entities key of the server vault, so that a row changed outside the store reads back with
    /// isSignatureValid false. Changes are written when the scope commits.
    /// </summary>
    [Serializable]
    public class WebSpacesRepository : IWebSpacesRepository
    {
        public const string Table =
            "CREATE TABLE IF NOT EXISTS webSpace (webSpaceId TEXT NOT NULL PRIMARY KEY, tenantId TEXT NOT NULL, externalWebSpaceId TEXT NOT NULL, " +
            "spaceNameNormalized TEXT NOT NULL, webSpaceConfigurationXml TEXT NOT NULL, syncTag TEXT, syncDate TEXT, signature TEXT NOT NULL, " +
            "documentRev TEXT NOT NULL, lastUpdated TEXT NOT NULL)";

        private const string TableName = "main.webSpace";

        internal ISyncReadWriteLock @lock;
        internal object context;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;

        public WebSpacesRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }

        public WebSpaceEntity[] GetAllByTenant(string tenantId) =>
            this.read(() => this.rows(tenantId).OrderBy(item => ((IColumnHolder)item).GetColumn<string>("spaceNameNormalized")).Select(this.map).ToArray());

        public FSharpOption<WebSpaceEntity> GetBySpaceName(string tenantId, string spaceName) =>
            this.read(() => this.single(tenantId, "spaceNameNormalized", normalize(spaceName)));

        public FSharpOption<WebSpaceEntity> GetByExternalId(string tenantId, string externalId) =>
            this.read(() => this.single(tenantId, "externalWebSpaceId", externalId));

        public FSharpOption<WebSpaceEntity> GetById(string tenantId, WebSpaceId webSpaceId) =>
            this.read(() => this.single(tenantId, "webSpaceId", webSpaceId.AsString()));

        public WebSpaceEntity Create(CreateWebSpaceDbRequest request) => this.read(() =>
        {
            var dataContext = ((IWithDataContext)((ISqlDataContext)this.context).CreateEntities(TableName)).DataContext;
            var entity = dataContext.CreateEntity(TableName);
            entity._State = EntityState.Created;
            dataContext.SubmitChangedEntity(entity);
            entity.SetColumn("webSpaceId", Guid.NewGuid().ToString("D"));
            entity.SetColumn("tenantId", request.GatewayWebSpaceFqn.tenantId);
            entity.SetColumn("externalWebSpaceId", request.GatewayWebSpaceFqn.externalWebSpaceId);
            entity.SetColumn("spaceNameNormalized", normalize(request.SpaceName));
            return this.write(entity, request.WebSpaceConfiguration, request.SyncDetails);
        });

        public WebSpaceEntity Update(UpdateWebSpaceDbRequest request) => this.read(() =>
        {
            var entity = this.find(request.TenantId, "webSpaceId", request.WebSpaceId.AsString()) ?? throw new Exception("Web space not found");
            return this.write(entity, request.WebSpaceConfiguration, request.SyncDetails);
        });

        public void Delete(DeleteWebSpaceDbRequest request) => this.read(() =>
        {
            var entity = this.find(request.TenantId, "webSpaceId", request.WebSpaceId.AsString()) ?? throw new Exception("Web space not found");
            entity.Delete();
            return 0;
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

        internal static string normalize(string spaceName) => spaceName?.Trim().ToLowerInvariant();

        private IQueryable<SqlEntity> rows(string tenantId) =>
            ((ISqlDataContext)this.context).CreateEntities(TableName).Where(item => ((IColumnHolder)item).GetColumn<string>("tenantId") == tenantId);

        private SqlEntity find(string tenantId, string column, string value) =>
            this.rows(tenantId).SingleOrDefault(item => ((IColumnHolder)item).GetColumn<string>(column) == value);

        private FSharpOption<WebSpaceEntity> single(string tenantId, string column, string value)
        {
            var entity = this.find(tenantId, column, value);
            return entity == null ? FSharpOption<WebSpaceEntity>.None : FSharpOption<WebSpaceEntity>.Some(this.map(entity));
        }

        private WebSpaceEntity write(SqlEntity entity, WebSpaceConfiguration configuration, SyncDetails syncDetails)
        {
            entity.SetColumn("webSpaceConfigurationXml", new XElement("WebSpaceConfiguration",
                new XElement("Name", configuration.Name), new XElement("Slug", configuration.Slug), new XElement("Description", configuration.Description)).ToString());
            ((IColumnHolder)entity).SetColumnOption("syncTag", syncDetails?.SyncTag == null ? FSharpOption<string>.None : FSharpOption<string>.Some(syncDetails.SyncTag.AsString()));
            ((IColumnHolder)entity).SetColumnOption("syncDate", syncDetails?.SyncDate);
            entity.SetColumn("documentRev", Guid.NewGuid().ToString("N"));
            entity.SetColumn("lastUpdated", DateTime.UtcNow);
            entity.SetColumn("signature", this.signature(entity).BuildSignature());
            return this.map(entity);
        }

        private SignatureBuilder signature(SqlEntity entity)
        {
            var columns = (IColumnHolder)entity;
            return new SignatureBuilder(this.dbSignatureKeyConfiguration.GetGatewayLocalEntitiesSignatureKey())
                .AddField("webSpaceId", columns.GetColumn<string>("webSpaceId"))
                .AddField("tenantId", columns.GetColumn<string>("tenantId"))
                .AddField("externalWebSpaceId", columns.GetColumn<string>("externalWebSpaceId"))
                .AddField("spaceNameNormalized", columns.GetColumn<string>("spaceNameNormalized"))
                .AddField("webSpaceConfigurationXml", columns.GetColumn<string>("webSpaceConfigurationXml"))
                .AddField("syncTag", columns.GetColumnOption<string>("syncTag"))
                .AddField("documentRev", columns.GetColumn<string>("documentRev"));
        }

        internal WebSpaceEntity map(SqlEntity sqldbEntity)
        {
            var columns = (IColumnHolder)sqldbEntity;
            var xml = XElement.Parse(columns.GetColumn<string>("webSpaceConfigurationXml"));
            var configuration = new WebSpaceConfiguration((string)xml.Element("Name"), (string)xml.Element("Slug"), (string)xml.Element("Description"));
            var syncTag = columns.GetColumnOption<string>("syncTag");
            var syncDate = columns.GetColumnOption<DateTime>("syncDate");
            var externalWebSpaceId = columns.GetColumn<string>("externalWebSpaceId");
            var syncDetails = new WebSpaceSyncDetails
            {
                syncTag = syncTag == null ? null : SyncTag.FromString(syncTag.Value),
                syncDate = syncDate == null ? null : FSharpOption<DateTime>.Some(syncDate.Value.ToUniversalTime()),
                gatewayWebSpaceId = externalWebSpaceId,
            };
            return new WebSpaceEntity(WebSpaceId.NewWebSpaceId(Guid.Parse(columns.GetColumn<string>("webSpaceId"))), configuration, syncDetails,
                new GatewayWebSpaceFqn(columns.GetColumn<string>("tenantId"), externalWebSpaceId),
                this.signature(sqldbEntity).IsSignatureValid(columns.GetColumn<string>("signature")))
            {
                SpaceId = columns.GetColumn<string>("spaceNameNormalized")
            };
        }
    }
}
