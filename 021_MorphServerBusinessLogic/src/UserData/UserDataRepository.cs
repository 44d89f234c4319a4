using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Database;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Helper;

namespace Morph.Server.BusinessLogic.UserData;

/// <summary>
/// One row of the <c>RecentPlaces</c> table.
/// Identifies a "place" the user has recently visited in the application.
/// </summary>
/// <param name="UserId">User identifier.</param>
/// <param name="SpaceName">Name of the Space the user visited.</param>
/// <param name="FeatureType">Visited feature within the Space.</param>
/// <param name="FirstVisitAt">UTC timestamp of the first recorded visit to this place.</param>
/// <param name="LastVisitAt">UTC timestamp of the most recent visit to this place; drives sort order.</param>
public sealed record RecentPlaceRecord(
    string UserId,
    string SpaceName,
    string FeatureType,
    DateTime FirstVisitAt,
    DateTime LastVisitAt);

/// <summary>
/// Server-side data access for the <c>UserData</c> repository, which stores per-user application
/// data such as Recent Places.
/// Extends <see cref="SqliteRepositoryBase"/> and guards the table with a Reader-Writer lock.
/// </summary>
/// <remarks>
/// <para>
/// If the file does not exist, <see cref="OnCreateDatabaseFile"/> creates it as empty;
/// <see cref="OnCreateSchema"/> then initializes the schema and runs any pending migrations from <see cref="Migrations"/>.
/// </para>
/// <para>
/// IMPORTANT: every write method MUST use <c>using ReaderWriterLockSlimExtensions.UseWriteLock();</c>
/// to take the global writer lock for the whole operation (read + modify + write).
/// </para>
/// <para>
/// Schema for table <c>RecentPlaces</c>:
/// (<c>UserId</c>, <c>SpaceName</c>, <c>FeatureType</c>, <c>FirstVisitAt</c>, <c>LastVisitAt</c>)
/// with primary key (<c>UserId</c>, <c>SpaceName</c>, <c>FeatureType</c>).
/// Datetimes are stored in ISO-8601 UTC format ("o"); reads obtain DateTimeKind.Utc values to avoid ambiguity.
/// </para>
/// <para>
/// Migrations: <c>MigrationHistory</c> tracks which migrations were applied;
/// <see cref="ExecuteMigrations"/> applies missing migrations from the static <see cref="Migrations"/> array in order.
/// The current set is empty; the initial schema (<see cref="CreateSchema"/>) forms the baseline.
/// </para>
/// <para>
/// <see cref="UpdateRecentPlacesForUser"/> is the single transactional read-modify-rewrite path; it reads the user's
/// existing places, hands them to <c>apply</c>, and rewrites the user's rows with the result.
/// <see cref="DeleteRecentPlacesForUser"/> and <see cref="DeleteRecentPlacesForSpace"/> remove user/space data wholesale.
/// </para>
/// </remarks>
/// <param name="databaseFilename">Path to the repository file.</param>
public sealed class UserDataRepository(string databaseFilename) : SqliteRepositoryBase
{
    private readonly string _databaseFilename = databaseFilename;

    /// <summary>
    /// Guards the whole <c>RecentPlaces</c> table (no per-row granularity):
    /// reads take the read lock, read+modify+write paths take the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim _readerWriterLock = new();

    protected override void OnCreateDatabaseFile()
    {
        // The full path is kept in DatabasePath, which the migration step later uses for exclusive
        // access.
        DatabasePath = Path.GetFullPath(_databaseFilename);
        if (!File.Exists(DatabasePath))
        {
            // Creates an empty file only; tables come from OnCreateSchema, so an existing file is
            // never truncated.
            File.Create(DatabasePath).Close();
        }
    }

    protected override void OnCreateSchema(SQLiteTransaction tx)
    {
        // Schema must exist before migrations, since migrations read and write MigrationHistory.
        CreateSchema(tx);
        ExecuteMigrations(tx);
    }

    protected override void OnAfterInitialize(SQLiteTransaction tx)
    {
    }

    /// <summary>
    /// Returns the recent places recorded for <paramref name="userId"/>, ordered by most recent visit.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    public IReadOnlyList<RecentPlaceRecord> GetRecentPlacesForUser(string userId)
    {
        using var readLock = _readerWriterLock.UseReadLock();
        // Rows come back newest first by LastVisitAt; an unknown user gives an empty list.
        return ReadRecentPlacesForUser(userId);
    }

    /// <summary>
    /// Full transactional read-modify-rewrite of a user's recent places.
    /// Replaces the whole user partition from <paramref name="apply"/>'s result.
    /// </summary>
    public void UpdateRecentPlacesForUser(string userId, Func<IReadOnlyList<RecentPlaceRecord>, IReadOnlyList<RecentPlaceRecord>> apply)
    {
        // The write lock spans the read, the callback and the rewrite, so two updates for one user
        // cannot interleave and lose a visit.
        using var writeLock = _readerWriterLock.UseWriteLock();
        this.WrapInTransaction(tx =>
        {
            var current = ReadRecentPlacesForUserInTransaction(tx, userId);
            // apply gets the current rows newest first; whatever it returns becomes the user's
            // complete set, so returning an empty list clears the user.
            var updated = apply(current);
            ReplaceRecentPlacesForUser(tx, userId, updated);
        });
    }

    /// <summary>Deletes all recent places belonging to the given user.</summary>
    public void DeleteRecentPlacesForUser(string userId)
    {
        using var writeLock = _readerWriterLock.UseWriteLock();
        const string sql = "DELETE FROM RecentPlaces WHERE UserId = @UserId";
        // ExecuteScalar is used only to run the DELETE; its result is discarded.
        _ = this.ExecuteScalar<int>(sql, new SQLiteParameter("@UserId", userId));
    }

    /// <summary>
    /// Removes every Recent Places entry that references the given Space across all users and feature types.
    /// </summary>
    public void DeleteRecentPlacesForSpace(string spaceName)
    {
        using var writeLock = _readerWriterLock.UseWriteLock();
        const string sql = "DELETE FROM RecentPlaces WHERE SpaceName = @SpaceName";
        _ = this.ExecuteScalar<int>(sql, new SQLiteParameter("@SpaceName", spaceName));
    }

    private const string SelectByUserSql =
        "SELECT UserId, SpaceName, FeatureType, FirstVisitAt, LastVisitAt FROM RecentPlaces WHERE UserId = @UserId";

    private List<RecentPlaceRecord> ReadRecentPlacesForUser(string userId) =>
        this.ExecuteQuery(
                SelectByUserSql,
                ReadRecords,
                new SQLiteParameter("@UserId", userId))
            .OrderByDescending(r => r.LastVisitAt)
            .ToList();

    private List<RecentPlaceRecord> ReadRecentPlacesForUserInTransaction(SQLiteTransaction tx, string userId) =>
        this.ExecuteQueryInTransaction<RecentPlaceRecord>(
                SelectByUserSql,
                tx,
                ReadRecords,
                new SQLiteParameter("@UserId", userId))
            .OrderByDescending(r => r.LastVisitAt)
            .ToList();

    /// <summary>Deletes all of the user's rows and re-inserts them in one transaction.</summary>
    private void ReplaceRecentPlacesForUser(SQLiteTransaction tx, string userId, IReadOnlyList<RecentPlaceRecord> items)
    {
        // Delete-then-insert inside one transaction; if any insert fails, the transaction rollback
        // keeps the old rows.
        _ = this.ExecuteScalarInTransaction<int>(
            "DELETE FROM RecentPlaces WHERE UserId = @UserId",
            tx,
            new SQLiteParameter("@UserId", userId));

        // Items are written as given, including their UserId; two items with the same (UserId,
        // SpaceName, FeatureType) break the primary key and fail the update.
        foreach (var item in items)
        {
            _ = this.ExecuteScalarInTransaction<int>(
                @"INSERT INTO RecentPlaces
                    (UserId, SpaceName, FeatureType, FirstVisitAt, LastVisitAt)
                   VALUES (@UserId, @SpaceName, @FeatureType, @FirstVisitAt, @LastVisitAt)",
                tx,
                new SQLiteParameter("@UserId", item.UserId),
                new SQLiteParameter("@SpaceName", item.SpaceName),
                new SQLiteParameter("@FeatureType", item.FeatureType),
                new SQLiteParameter("@FirstVisitAt", ToStorage(item.FirstVisitAt)),
                new SQLiteParameter("@LastVisitAt", ToStorage(item.LastVisitAt)));
        }
    }

    private const string RecentPlacesTable = "RecentPlaces";
    private const string ColUserId = "UserId";
    private const string ColSpaceName = "SpaceName";
    private const string ColFeatureType = "FeatureType";
    private const string ColFirstVisitAt = "FirstVisitAt";
    private const string ColLastVisitAt = "LastVisitAt";

    private static IEnumerable<RecentPlaceRecord> ReadRecords(SQLiteDataReader reader)
    {
        while (reader.Read())
        {
            // Column names must match the SELECT in SelectByUserSql.
            yield return new RecentPlaceRecord(
                reader[ColUserId].ToString()!,
                reader[ColSpaceName].ToString()!,
                reader[ColFeatureType].ToString()!,
                FromStorage(reader[ColFirstVisitAt]),
                FromStorage(reader[ColLastVisitAt]));
        }
    }

    // Datetimes are stored as ISO-8601 round-trip ("o"), in UTC ("Z" suffix), for sortability and unambiguity.
    private static string ToStorage(DateTime value) =>
        (value.Kind == DateTimeKind.Utc ? value : (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc)))
        .ToString("o", CultureInfo.InvariantCulture);

    // Ensures Kind == Utc on read regardless of the value's own Kind, so callers can rely on UTC.
    private static DateTime FromStorage(object raw)
    {
        // Values may arrive already as DateTime or as the stored "o" text; RoundtripKind keeps the
        // "Z" as Utc.
        DateTime parsed = raw is DateTime dt ? dt : DateTime.Parse((string)raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        // Unspecified or Local values are relabelled as Utc without shifting the clock time.
        return parsed.Kind == DateTimeKind.Utc ? parsed : DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
    }

    private void ExecuteMigrations(SQLiteTransaction tx)
    {
        // Held for the whole loop so no other process touches the file while migrations run; waits
        // up to 15 seconds.
        using var sqliteExclusiveAccess = new SqliteExclusiveAccessHelper(DatabasePath, TimeSpan.FromSeconds(15));
        foreach (var migration in Migrations)
        {
            try
            {
                // A migration already listed in MigrationHistory is skipped, so each runs once per
                // database.
                var count = this.ExecuteScalarInTransaction<int>(
                    "SELECT COUNT(*) FROM MigrationHistory WHERE MigrationId = @MigrationId",
                    tx,
                    new SQLiteParameter("@MigrationId", migration.MigrationId));
                if (count > 0)
                    continue;

                const string successMessageTemplate = "UserData migration {migrationId} applied";
                Loggers.WebConsole.Information("Applying UserData migration {migrationId}", migration.MigrationId);

                // The migration and its history row share the transaction, so a failure leaves
                // neither applied.
                migration.Apply(tx, this);
                count = this.ExecuteScalarInTransaction<int>(
                    @"INSERT OR REPLACE INTO MigrationHistory (MigrationId, ProgramVersion)
                          VALUES (@MigrationId, @ProgramVersion); SELECT changes();",
                    tx,
                    new SQLiteParameter("@MigrationId", migration.MigrationId),
                    new SQLiteParameter("@ProgramVersion", ContractsUtil.GetVersion().ToString()));

                Loggers.WebConsole.Information(successMessageTemplate, migration.MigrationId);
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "UserData migration {migrationId} failed", migration.MigrationId);
                // Rethrown so the surrounding initialization fails instead of running on a partly
                // migrated schema.
                throw;
            }
        }
    }

    private static void CreateSchema(SQLiteTransaction tx)
    {
        // Datetimes are text columns; "o" UTC strings sort in time order.
        using (var cmd = new SQLiteCommand(
            @"CREATE TABLE IF NOT EXISTS RecentPlaces (
                        UserId       NVARCHAR NOT NULL,
                        SpaceName    NVARCHAR NOT NULL,
                        FeatureType  NVARCHAR NOT NULL,
                        FirstVisitAt NVARCHAR NOT NULL,
                        LastVisitAt  NVARCHAR NOT NULL,
                        PRIMARY KEY (UserId, SpaceName, FeatureType))",
            tx.Connection, tx))
        {
            cmd.ExecuteNonQuery();
        }

        // Unified migration/history tracking table.
        using (var cmd = new SQLiteCommand(
            @"CREATE TABLE IF NOT EXISTS MigrationHistory (
                        MigrationId NVARCHAR NOT NULL,
                        ProgramVersion NVARCHAR NOT NULL,
                        PRIMARY KEY (MigrationId))",
            tx.Connection, tx))
        {
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Entries are applied in array order; append new ones and keep each MigrationId unchanged once
    /// shipped.
    /// </summary>
    private static readonly Migration[] Migrations = Array.Empty<Migration>();

    private sealed class Migration
    {
        public string MigrationId { get; init; }

        public Action<SQLiteTransaction, UserDataRepository> Apply { get; init; }
    }
}
