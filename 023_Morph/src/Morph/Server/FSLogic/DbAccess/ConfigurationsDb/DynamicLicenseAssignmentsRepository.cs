/*
 * Reads and changes dynamic license assignment rows in the "main.DynamicLicenseAssignments" table
 * through an SQLProvider data context, turning each SqlEntity into a
 * DynamicLicenseAssignmentDbEntity with mapDynamicLicenseAssignmentDbEntity. Every public method
 * takes the read side of the shared lock and releases it in a finally block. Id lookups go through
 * tryFindById, and F# None comes back as null, which is why results are tested against null.
 * Delete(id, rowVersion) and UpdateUser check the stored RowVersion before acting. Changes are
 * made on tracked entities, and no method here submits pending changes to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

/// <summary>
/// Repository over one table; its two fields must be set before any method is called.
/// </summary>
[Serializable]
public class DynamicLicenseAssignmentsRepository : IDynamicLicenseAssignmentsRepository
{

    /// <summary>
    /// Shared lock; every method here enters only its read side, so callers holding it for reading
    /// do not block each other.
    /// </summary>
    internal ISyncReadWriteLock @lock;
    /// <summary>
    /// Held as object and cast to ISqlDataContext at each use; the same context tracks every entity
    /// this class changes.
    /// </summary>
    internal object context;

    /// <summary>
    /// Returns Some with the mapped row, or null (None) when no row has the id; any exception, such
    /// as Guid.Parse failing during mapping, also yields null.
    /// </summary>
    public FSharpOption<DynamicLicenseAssignmentDbEntity> GetById(Guid id)
    {
        this.@lock.EnterReadLock();
        try
        {
            try
            {
                var fsOption = this.tryFindById(id);
                if (fsOption != null)
                {
                    var data = fsOption;
                    var item = data.Value;
                    return FSharpOption<DynamicLicenseAssignmentDbEntity>.Some(this.mapDynamicLicenseAssignmentDbEntity(item));
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Rows sorted by UserName; unlike GetAllByUsageTimeline, errors here propagate to the caller.
    /// </summary>
    public DynamicLicenseAssignmentDbEntity[] GetAll()
    {
        this.@lock.EnterReadLock();
        try
        {
            var data =
                from item in ((ISqlDataContext)this.context).CreateEntities("main.DynamicLicenseAssignments")
                orderby ((IColumnHolder)item).GetColumn<string>("UserName")
                select item;
            return ((IEnumerable<SqlEntity>)data).Select(this.mapDynamicLicenseAssignmentDbEntity).ToArray();
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    public DynamicLicenseAssignmentDbEntity[] GetAllByUsageTimeline()
    {
        this.@lock.EnterReadLock();
        try
        {
            try
            {
                // Sorted by PackName, then newest LastTokenIssueTime first within each pack; for
                // example, two rows in pack A issued at 10:00 and 09:00 come out as 10:00, then
                // 09:00.
                var data =
                    from item in ((ISqlDataContext)this.context).CreateEntities("main.DynamicLicenseAssignments")
                    orderby ((IColumnHolder)item).GetColumn<string>("PackName"), ((IColumnHolder)item).GetColumnOption<DateTime>("LastTokenIssueTime") descending
                    select item;
                return ((IEnumerable<SqlEntity>)data).Select(this.mapDynamicLicenseAssignmentDbEntity).ToArray();
            }
            catch (Exception e)
            {
                // Any failure in the query or mapping yields an empty array rather than an
                // exception.
                return Array.Empty<DynamicLicenseAssignmentDbEntity>();
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Optimistic delete: a missing id does nothing, while an existing row whose RowVersion differs
    /// from the given one throws.
    /// </summary>
    public void Delete(Guid id, Guid rowVersion)
    {
        this.@lock.EnterReadLock();
        try
        {
            var idAsString = id.ToString();
            var rowVersionAsString = rowVersion.ToString();
            // SingleOrDefault gives null (None) when no row matches and throws if more than one
            // row shares the id.
            var fsOption = (
                from item in ((ISqlDataContext)this.context).CreateEntities("main.DynamicLicenseAssignments")
                where ((IColumnHolder)item).GetColumn<string>("Id") == idAsString
                select FSharpOption<SqlEntity>.Some(item)).SingleOrDefault();
            if (fsOption != null)
            {
                var data = fsOption;
                var item = data.Value;
                // RowVersion is compared in Guid default string form, the same form AddUser and
                // UpdateUser write.
                if (((IColumnHolder)item).GetColumn<string>("RowVersion") == rowVersionAsString)
                {
                    // Only marks the tracked entity as deleted in the context.
                    item.Delete();
                }
                else
                {
                    throw new Exception("RowVersion mismatch");
                }
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Unconditional delete with no RowVersion check; an unknown id is ignored.
    /// </summary>
    public void Delete(Guid id)
    {
        this.@lock.EnterReadLock();
        try
        {
            var fsOption = this.tryFindById(id);
            if (fsOption != null)
            {
                var data = fsOption;
                data.Value.Delete();
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Creates a new row with a fresh Id and RowVersion, LastUpdated set to now in UTC, and a fixed
    /// token duration; the mapped result carries the generated Id and RowVersion for the caller.
    /// </summary>
    public DynamicLicenseAssignmentDbEntity AddUser(AddUserDbDataRequest data)
    {
        this.@lock.EnterReadLock();
        try
        {
            var entity = ((IWithDataContext)((ISqlDataContext)((ISqlDataContext)this.context)).CreateEntities("main.DynamicLicenseAssignments"))
                .DataContext.CreateEntity("main.DynamicLicenseAssignments");
            // The entity is put in the Created state and registered with the context before its
            // columns are filled, so the later SetColumn calls change an entity the context
            // already tracks.
            entity._State = EntityState.Created;
            ((IWithDataContext)((ISqlDataContext)((ISqlDataContext)this.context)).CreateEntities("main.DynamicLicenseAssignments")).DataContext
                .SubmitChangedEntity(entity);
            var entity1 = entity;
            entity1.SetColumn<string>("Id", System.Guid.NewGuid().ToString());
            entity1.SetColumn<DateTime>("LastUpdated", DateTime.UtcNow);
            entity1.SetColumn<string>("RowVersion", System.Guid.NewGuid().ToString());
            entity1.SetColumn<string>("UserName", data.UserName);
            entity1.SetColumn<string>("PackName", data.PackName);
            string tags = data.Tags;
            ((IColumnHolder)entity1).SetColumnOption<string>("Tags", FSharpOption<string>.Some(tags));
            // 48 hours is 48 × 3600 = 172800 seconds.
            entity1.SetColumn<long>("TokenDurationSeconds", (long)TimeSpan.FromHours(48.0).TotalSeconds);
            return this.mapDynamicLicenseAssignmentDbEntity(entity1);
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Sets or clears QuarantinedOn (passing None clears it) without checking RowVersion or
    /// touching LastUpdated; an unknown id throws.
    /// </summary>
    public DynamicLicenseAssignmentDbEntity MoveToQuarantine(Guid id, FSharpOption<DateTime> quarantinedOn)
    {
        this.@lock.EnterReadLock();
        try
        {
            var fsOption = this.tryFindById(id);
            if (fsOption != null)
            {
                var data = fsOption;
                var entity = data.Value;
                ((IColumnHolder)entity).SetColumnOption<DateTime>("QuarantinedOn", quarantinedOn);
                return this.mapDynamicLicenseAssignmentDbEntity(entity);
            }
            else
            {
                throw new Exception("User not found");
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Copies every mutable field from the given entity onto the stored row without comparing
    /// RowVersion; an unknown id throws.
    /// </summary>
    public DynamicLicenseAssignmentDbEntity Update(DynamicLicenseAssignmentDbEntity entity)
    {
        this.@lock.EnterReadLock();
        try
        {
            var fsOption = this.tryFindById(entity.Id);
            if (fsOption != null)
            {
                var data = fsOption;
                var entity1 = data.Value;
                string tags = entity.Tags;
                ((IColumnHolder)entity1).SetColumnOption<string>("Tags", FSharpOption<string>.Some(tags));
                entity1.SetColumn<DateTime>("LastUpdated", DateTime.UtcNow);
                // The RowVersion is taken from the caller rather than generated, so the row keeps
                // whatever version the caller supplies.
                entity1.SetColumn<string>("RowVersion", entity.RowVersion.ToString());
                ((IColumnHolder)entity1).SetColumnOption<DateTime>("QuarantinedOn", DbUtilsModule.mapDateOption(entity.QuarantinedOn));
                ((IColumnHolder)entity1).SetColumnOption<string>("AppName", entity.AppName);
                ((IColumnHolder)entity1).SetColumnOption<string>("AppVersion", entity.AppVersion);
                ((IColumnHolder)entity1).SetColumnOption<DateTime>("LastIssuedTokenExpirationTime", DbUtilsModule.mapDateOption(entity.LastIssuedTokenExpirationTime));
                ((IColumnHolder)entity1).SetColumnOption<DateTime>("LastTokenIssueTime", DbUtilsModule.mapDateOption(entity.LastTokenIssueTime));
                ((IColumnHolder)entity1).SetColumnOption<DateTime>("LastUserActivity", DbUtilsModule.mapDateOption(entity.LastUserActivity));
                entity1.SetColumn<string>("PackName", entity.PackName);
                // TokenDuration is truncated to whole seconds, e.g. 90.7 seconds is stored as 90.
                entity1.SetColumn<long>("TokenDurationSeconds", (long)entity.TokenDuration.TotalSeconds);
                entity1.SetColumn<string>("UserName", entity.UserName);
                return this.mapDynamicLicenseAssignmentDbEntity(entity1);
            }
            else
            {
                throw new Exception("Record not found");
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Optimistic update of PackName and Tags: the stored RowVersion must equal the given one, and
    /// a new RowVersion is generated, so the next call must use the version returned here.
    /// </summary>
    public DynamicLicenseAssignmentDbEntity UpdateUser(Guid id, Guid rowVersion, UpdateUserDbDataRequest data)
    {
        this.@lock.EnterReadLock();
        try
        {
            var rowVersionAsString = rowVersion.ToString();
            var fsOption = this.tryFindById(id);
            if (fsOption != null)
            {
                var data1 = fsOption;
                var entity = data1.Value;
                // A mismatch is checked before anything is written, so a failed call leaves the
                // row unchanged.
                if (((IColumnHolder)entity).GetColumn<string>("RowVersion") == rowVersionAsString)
                {
                    entity.SetColumn<string>("PackName", data.PackName);
                    string tags = data.Tags;
                    ((IColumnHolder)entity).SetColumnOption<string>("Tags", FSharpOption<string>.Some(tags));
                    entity.SetColumn<DateTime>("LastUpdated", DateTime.UtcNow);
                    entity.SetColumn<string>("RowVersion", System.Guid.NewGuid().ToString());
                    return this.mapDynamicLicenseAssignmentDbEntity(entity);
                }
                else
                {
                    throw new Exception("RowVersion mismatch");
                }
            }
            else
            {
                throw new Exception("User not found");
            }
        }
        finally
        {
            this.@lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Converts a row to the entity record; a malformed Id or RowVersion makes Guid.Parse throw.
    /// </summary>
    internal DynamicLicenseAssignmentDbEntity mapDynamicLicenseAssignmentDbEntity(SqlEntity sqldbEntity)
    {
        var columns = (IColumnHolder)sqldbEntity;
        var id = Guid.Parse(columns.GetColumn<string>("Id"));
        // ToUniversalTime treats a DateTime of Unspecified or Local kind as local time and shifts
        // it to UTC, while one already of Utc kind is returned unchanged.
        var utcOrLocalToLat = columns.GetColumn<DateTime>("LastUpdated").ToUniversalTime();
        var rowVersion = Guid.Parse(columns.GetColumn<string>("RowVersion"));
        var userName = columns.GetColumn<string>("UserName");
        var packName = columns.GetColumn<string>("PackName");
        var data = columns.GetColumnOption<string>("Tags");
        string tags;
        // A missing Tags value maps to the empty string, so the record's Tags is never None.
        if (data != null)
        {
            tags = data.Value;
        }
        else
        {
            tags = "";
        }
        // The optional date columns pass through DbUtilsModule.mapDateOption, the same helper
        // Update uses when writing them back.
        return new(
            id,
            utcOrLocalToLat,
            rowVersion,
            userName,
            packName,
            tags,
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("LastTokenIssueTime")),
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("LastUserActivity")),
            columns.GetColumnOption<string>("AppVersion"),
            columns.GetColumnOption<string>("AppName"),
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("LastIssuedTokenExpirationTime")),
            TimeSpan.FromSeconds((double)columns.GetColumn<long>("TokenDurationSeconds")),
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("QuarantinedOn")));
    }

    /// <summary>
    /// Finds the single row whose Id column equals the Guid's default string form, returning null
    /// (None) when none matches; more than one match throws.
    /// </summary>
    internal FSharpOption<SqlEntity> tryFindById(Guid id)
    {
        var idAsString = id.ToString();
        return (
            from item in ((ISqlDataContext)this.context).CreateEntities("main.DynamicLicenseAssignments")
            where ((IColumnHolder)item).GetColumn<string>("Id") == idAsString
            select FSharpOption<SqlEntity>.Some(item)).SingleOrDefault();
    }
}
