using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

/// <summary>
/// The advanced space licence assignments of the configurations store (the AdvancedSpaceLicenseAssignments table,
/// with the columns of AdvancedSpaceLicenseAssignmentRow), over the data context of a scope, as the user assignments
/// repository keeps its rows: every call takes the shared lock's read side, and the changes are written when the
/// scope commits. Data access only: what a licence pack allows is checked by its callers.
/// </summary>
[Serializable]
public class DynamicAdvancedSpaceLicenseAssignmentsRepository : IDynamicAdvancedSpaceLicenseAssignmentsRepository
{
    public const string Table =
        "CREATE TABLE IF NOT EXISTS AdvancedSpaceLicenseAssignments (Id TEXT NOT NULL PRIMARY KEY, LastUpdated TEXT NOT NULL, " +
        "RowVersion TEXT NOT NULL, SpaceName TEXT NOT NULL, PackName TEXT NOT NULL, LastTokenIssueTime TEXT, LastActivity TEXT, Tags TEXT)";

    private const string TableName = "main.AdvancedSpaceLicenseAssignments";

    internal ISyncReadWriteLock @lock;
    internal object context;

    public DynamicAdvancedSpaceLicenseAssignmentsRepository(ISyncReadWriteLock @lock, object context)
    {
        this.@lock = @lock;
        this.context = context;
    }

    /// <summary>Grouped by pack, the most recent token issue first within each pack.</summary>
    public AdvancedSpaceLicenseAssignmentEntity[] GetAllByUsageTimeline() => this.read(() =>
        ((ISqlDataContext)this.context).CreateEntities(TableName)
            .OrderBy(item => ((IColumnHolder)item).GetColumn<string>("PackName"))
            .ThenByDescending(item => ((IColumnHolder)item).GetColumnOption<DateTime>("LastTokenIssueTime"))
            .AsEnumerable().Select(this.mapEntity).ToArray());

    /// <summary>With a row version, the row is deleted only if the caller holds the stored one; an unknown id is ignored.</summary>
    public void Delete(Guid id, FSharpOption<Guid> rowVersion) => this.read(() =>
    {
        var entity = this.tryFindById(id);
        if (entity != null)
        {
            if (rowVersion != null && ((IColumnHolder)entity).GetColumn<string>("RowVersion") != rowVersion.Value.ToString())
            {
                throw new Exception("RowVersion mismatch");
            }
            entity.Delete();
        }
        return 0;
    });

    /// <summary>Id and RowVersion are made here; a new assignment has not issued a token yet.</summary>
    public AdvancedSpaceLicenseAssignmentEntity Add(AddConsumerSpaceRequest data) => this.read(() =>
    {
        var dataContext = ((IWithDataContext)((ISqlDataContext)this.context).CreateEntities(TableName)).DataContext;
        var entity = dataContext.CreateEntity(TableName);
        entity._State = EntityState.Created;
        dataContext.SubmitChangedEntity(entity);
        entity.SetColumn("Id", Guid.NewGuid().ToString());
        entity.SetColumn("LastUpdated", DateTime.UtcNow);
        entity.SetColumn("RowVersion", Guid.NewGuid().ToString());
        entity.SetColumn("SpaceName", data.SpaceName);
        entity.SetColumn("PackName", data.PackName);
        ((IColumnHolder)entity).SetColumnOption("Tags", FSharpOption<string>.Some(data.Tags));
        return this.mapEntity(entity);
    });

    /// <summary>Copies every field of the given entity, its row version as given (no version check).</summary>
    public AdvancedSpaceLicenseAssignmentEntity Update(AdvancedSpaceLicenseAssignmentEntity entity) => this.read(() =>
    {
        var row = this.tryFindById(entity.Id) ?? throw new Exception("Record not found");
        row.SetColumn("LastUpdated", DateTime.UtcNow);
        row.SetColumn("RowVersion", entity.RowVersion.ToString());
        row.SetColumn("SpaceName", entity.SpaceName);
        row.SetColumn("PackName", entity.PackName);
        ((IColumnHolder)row).SetColumnOption("LastTokenIssueTime", DbUtilsModule.mapDateOption(entity.LastTokenIssueTime));
        ((IColumnHolder)row).SetColumnOption("LastActivity", DbUtilsModule.mapDateOption(entity.LastActivity));
        ((IColumnHolder)row).SetColumnOption("Tags", FSharpOption<string>.Some(entity.Tags));
        return this.mapEntity(row);
    });

    /// <summary>Changes the pack and tags only when the row version matches, and gives the row a new version.</summary>
    public AdvancedSpaceLicenseAssignmentEntity Update(Guid id, Guid rowVersion, UpdateAdvancedSpaceDbDataRequest data) => this.read(() =>
    {
        var row = this.tryFindById(id) ?? throw new Exception("Space not found");
        if (((IColumnHolder)row).GetColumn<string>("RowVersion") != rowVersion.ToString())
        {
            throw new Exception("RowVersion mismatch");
        }
        row.SetColumn("PackName", data.PackName);
        ((IColumnHolder)row).SetColumnOption("Tags", FSharpOption<string>.Some(data.Tags));
        row.SetColumn("LastUpdated", DateTime.UtcNow);
        row.SetColumn("RowVersion", Guid.NewGuid().ToString());
        return this.mapEntity(row);
    });

    internal AdvancedSpaceLicenseAssignmentEntity mapEntity(SqlEntity sqldbEntity)
    {
        var columns = (IColumnHolder)sqldbEntity;
        var tags = columns.GetColumnOption<string>("Tags");
        return new AdvancedSpaceLicenseAssignmentEntity(
            Guid.Parse(columns.GetColumn<string>("Id")),
            columns.GetColumn<DateTime>("LastUpdated").ToUniversalTime(),
            Guid.Parse(columns.GetColumn<string>("RowVersion")),
            columns.GetColumn<string>("SpaceName"),
            columns.GetColumn<string>("PackName"),
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("LastTokenIssueTime")),
            DbUtilsModule.mapDateOption(columns.GetColumnOption<DateTime>("LastActivity")),
            tags == null ? "" : tags.Value);
    }

    private SqlEntity tryFindById(Guid id)
    {
        var idAsString = id.ToString();
        return ((ISqlDataContext)this.context).CreateEntities(TableName).SingleOrDefault(item => ((IColumnHolder)item).GetColumn<string>("Id") == idAsString);
    }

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
}
