using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that reads a table of a database connector at each polling interval and fires when rows were added, as
    /// its condition tells: the maximum of a field grew, or the row count grew.
    /// </summary>
    [Serializable]
    public sealed class DbRowsAddedPollerConfiguration : PollerConfiguration
    {
        public DbRowsAddedPollerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan polling, ConnectorName connector, DbRowsAddedPollerFilter filter, string tableName,
            DbRowsAddedTriggerCondition condition, DocumentVersion version)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.pollingInterval = polling;
            this.connectorName = FSharpOption<ConnectorName>.Some(connector);
            this.Filter = filter;
            this.TableName = tableName;
            this.Condition = condition;
            this.documentVersion = version;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan PollingInterval => this.pollingInterval;

        public DbRowsAddedPollerFilter Filter { get; }

        public string TableName { get; }

        public DbRowsAddedTriggerCondition Condition { get; }

        public override string Description => "Rows added to " + this.TableName;

        public override PollerType PollerType => PollerType.DbRowsAddedPoller;
    }
}

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    /// <summary>
    /// The database poller has nothing to filter: its condition stands in the configuration.
    /// </summary>
    [Serializable]
    public sealed class DbRowsAddedPollerFilter : PollerFilterBase
    {
        public override string FilterType => "DbRowsAddedPollerFilter";

        public override bool IsTheSameAs(PollerFilterBase another) => another is DbRowsAddedPollerFilter;
    }

    /// <summary>
    /// The field a database trigger watches (an F# record): its name and the column type it had when the trigger was
    /// made.
    /// </summary>
    [Serializable]
    public sealed class DbRowsAddedTriggerField : IEquatable<DbRowsAddedTriggerField>
    {
        public DbRowsAddedTriggerField(string name, DbColumnType dbColumnType)
        {
            this.Name = name;
            this.DbColumnType = dbColumnType;
        }

        public string Name { get; }

        public DbColumnType DbColumnType { get; }

        public bool Equals(DbRowsAddedTriggerField other) =>
            other is not null && string.Equals(other.Name, this.Name, StringComparison.Ordinal) && other.DbColumnType == this.DbColumnType;

        public override bool Equals(object obj) => this.Equals(obj as DbRowsAddedTriggerField);

        public override int GetHashCode() => HashCode.Combine(this.Name, this.DbColumnType);
    }

    /// <summary>
    /// When a database trigger fires (an F# union): the maximum of a field increases, or the table row count increases.
    /// </summary>
    [Serializable]
    public abstract class DbRowsAddedTriggerCondition : IEquatable<DbRowsAddedTriggerCondition>
    {
        public static class Tags
        {
            public const int FieldValueIncreases = 0;
            public const int TableRowCountIncreases = 1;
        }

        private DbRowsAddedTriggerCondition()
        {
        }

        public abstract int Tag { get; }

        public static DbRowsAddedTriggerCondition NewFieldValueIncreases(DbRowsAddedTriggerField field) => new FieldValueIncreases(field);

        public static DbRowsAddedTriggerCondition TableRowCountIncreases { get; } = new _TableRowCountIncreases();

        public bool IsFieldValueIncreases => this.Tag == Tags.FieldValueIncreases;

        public bool IsTableRowCountIncreases => this.Tag == Tags.TableRowCountIncreases;

        public bool Equals(DbRowsAddedTriggerCondition other) =>
            other is not null && other.Tag == this.Tag
            && (this is not FieldValueIncreases f || Equals(f.field, ((FieldValueIncreases)other).field));

        public override bool Equals(object obj) => this.Equals(obj as DbRowsAddedTriggerCondition);

        public override int GetHashCode() => this is FieldValueIncreases f ? f.field.GetHashCode() : this.Tag;

        [Serializable]
        public sealed class FieldValueIncreases : DbRowsAddedTriggerCondition
        {
            internal FieldValueIncreases(DbRowsAddedTriggerField field)
            {
                this.field = field;
            }

            public DbRowsAddedTriggerField field { get; }

            public override int Tag => Tags.FieldValueIncreases;
        }

        [Serializable]
        public sealed class _TableRowCountIncreases : DbRowsAddedTriggerCondition
        {
            public override int Tag => Tags.TableRowCountIncreases;
        }
    }
}
