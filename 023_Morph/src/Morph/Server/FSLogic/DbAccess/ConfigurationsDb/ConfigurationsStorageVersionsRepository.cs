using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The versions of the configurations store, by name (the store reads its schema version under
    /// "Schema"), over the data context of a scope.
    /// </summary>
    [Serializable]
    public class ConfigurationsStorageVersionsRepository : IConfigurationsStorageVersionsRepository
    {
        internal ISyncReadWriteLock @lock;
        internal object context;

        public ConfigurationsStorageVersionsRepository(ISyncReadWriteLock @lock, object context)
        {
            this.@lock = @lock;
            this.context = context;
        }

        public FSharpOption<StorageVersionDbEntity> GetByName(string name)
        {
            this.@lock.EnterReadLock();
            try
            {
                var entity = ((ISqlDataContext)this.context).CreateEntities("main.StorageVersions")
                    .Where(item => ((IColumnHolder)item).GetColumn<string>("Name") == name)
                    .SingleOrDefault();
                return entity == null ? FSharpOption<StorageVersionDbEntity>.None : FSharpOption<StorageVersionDbEntity>.Some(this.map(entity));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }

        internal StorageVersionDbEntity map(SqlEntity sqldbEntity)
        {
            var columns = (IColumnHolder)sqldbEntity;
            return new StorageVersionDbEntity(columns.GetColumn<string>("Name"), (int)columns.GetColumn<long>("Version"));
        }
    }
}
