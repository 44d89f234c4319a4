/*
 * Converts "rows added" database poller triggers between request DTOs, stored trigger
 * configurations and response DTOs. The create path checks the table name, ties a generated id to
 * the task, and resolves the condition field through the injected utilities service. The update
 * path keeps the original id and may carry the stored condition over. Both paths stamp a new
 * document version. The reverse path maps condition, filter, switch, polling interval and
 * connector back to DTO form, and a pair of column type mappings translate between database column
 * types and their DTO names.
 */
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Exceptions;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.DbRowsAddedPoller;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;



namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public static class DbRowsAddedPollerTriggerDtoMapper
    {
        /// <summary>
        /// Builds a configuration for the task from a create request. It runs as a task only
        /// because resolving the condition may query the connector. It passes a null original
        /// configuration to ToCondition, so this path has nothing to carry over.
        /// </summary>
        public static async Task<TriggerSourceConfiguration> ToModel(Guid taskId, CreateDbRowsAddedPollerTriggerRequestDto dto,
            IDbTriggerUtilitiesService triggerUtilitiesService)
        {
            string tableName;
            // A null, empty or whitespace-only name such as "  " throws a plain Exception. This
            // happens before an id is generated or the connector is queried.
            if (!string.IsNullOrWhiteSpace(dto.TableName))
            {
                tableName = dto.TableName;
            }
            else
            {
                throw new Exception("Table name is required");
            }

            // The id's owner is built from the task id, so the new trigger belongs to that task.
            var id = CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId));

            var switch1 = TriggerSwitchDtoMapper.ToModel(dto.Switch);

            var notes = dto.Notes.SomeIfNotNullOrEmptyString();
            var polling = TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.PollingInterval);
            var connector = TriggerConnectorDtoMapper.ToModel(dto.ConnectorName);

            var filter = ToFilterModel(dto.Filter);

            var t = tableName;
            // For FieldValueIncreases this asks the connector for the named field of this table,
            // so connector name, table name and field name must all resolve there.
            var condition = await ToCondition(dto.ConnectorName, tableName, dto.Condition, triggerUtilitiesService, null);

            return new DbRowsAddedPollerConfiguration(
                id: id,
                @switch: switch1,
                notes: notes,
                polling: polling,
                connector: connector,
                filter: filter,
                tableName: t,
                condition: condition,
                version: DocumentVersion.GenerateNew());
        }

        /// <summary>
        /// Connector name and table name are used only for the field lookup. The original
        /// configuration matters only for the Unchanged kind.
        /// </summary>
        private static async Task<DbRowsAddedTriggerCondition> ToCondition(
            string connectorName, string tableName,
            TriggerConditionDto conditionDto,
            IDbTriggerUtilitiesService triggerUtilitiesService,
            DbRowsAddedPollerConfiguration originalConfiguration)
        {
            // Only FieldValueIncreases and Unchanged are accepted here; any other kind,
            // including TableRowCountIncreases, throws, even though ToConditionDto can emit
            // that kind when reading a trigger back.
            switch (conditionDto.Kind)
            {
                case TriggerConditionKindDto.FieldValueIncreases:
                    // The condition stores the field object returned by the connector lookup
                    // rather than the raw name. ToConditionDto later reads the name back from that
                    // field.
                    return DbRowsAddedTriggerCondition.NewFieldValueIncreases(
                        await triggerUtilitiesService.GetByNameFromConnector(connectorName, tableName,
                            conditionDto.FieldName));
                // Unchanged keeps the stored condition, so it works only on update; on create the
                // original configuration is null and this falls through to the exception.
                case TriggerConditionKindDto.Unchanged when originalConfiguration != null:
                    return originalConfiguration.Condition;
                default:
                    // nameof gives "Kind" as the reported parameter name.
                    throw new ArgumentOutOfRangeException(nameof(conditionDto.Kind));
            }
        }

        /// <summary>
        /// The reverse of ToCondition. A field-increase condition yields its kind plus the field's
        /// name. A row-count condition yields its kind with a null field name. A null condition
        /// throws ArgumentNullException.
        /// </summary>
        private static TriggerConditionDto ToConditionDto(DbRowsAddedTriggerCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            // The type pattern both tests the case and binds it, so the field is reachable only
            // inside this branch.
            if (condition is DbRowsAddedTriggerCondition.FieldValueIncreases fieldValueIncreases)
            {
                return new TriggerConditionDto()
                {
                    FieldName = fieldValueIncreases.field.Name,
                    Kind = TriggerConditionKindDto.FieldValueIncreases
                };
            }

            if (condition.IsTableRowCountIncreases)
            {
                return new TriggerConditionDto()
                {
                    Kind = TriggerConditionKindDto.TableRowCountIncreases,
                    FieldName = null
                };
            }

            // Any condition that is neither of the two handled cases ends here.
            throw new NotSupportedException(
                $"{nameof(DbRowsAddedTriggerCondition)} is not supported");
        }

        /// <summary>
        /// The id comes from the original configuration, so the trigger keeps its identity. Every
        /// other part comes from the request. Nothing omitted in the request is merged from the
        /// original, except the condition when its kind is Unchanged. A new document version is
        /// generated on each update.
        /// </summary>
        public static async Task<TriggerSourceConfiguration> ToModel(TriggerSourceConfiguration originalConfiguration,
            UpdateDbRowsAddedPollerTriggerRequestDto dto, IDbTriggerUtilitiesService triggerUtilitiesService)
        {
            var id = originalConfiguration.Id;
            var switch1 = TriggerSwitchDtoMapper.ToModel(dto.Switch);

            var notes = dto.Notes.SomeIfNotNullOrEmptyString();
            var polling = TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.PollingInterval);
            var connector = TriggerConnectorDtoMapper.ToModel(dto.ConnectorName);
            var filter = ToFilterModel(dto.Filter);

            // The table name is taken as given. Only the create path requires it to be non-blank.
            var tableName = dto.TableName;
            // The original configuration is passed so an Unchanged condition can be carried over;
            // if it is not a DbRowsAddedPollerConfiguration the cast yields null and Unchanged is
            // rejected.
            var condition =
                await ToCondition(dto.ConnectorName, dto.TableName, dto.Condition, triggerUtilitiesService, originalConfiguration as DbRowsAddedPollerConfiguration);

            return new DbRowsAddedPollerConfiguration(
                id: id,
                @switch: switch1,
                notes: notes,
                polling: polling,
                connector: connector,
                filter: filter,
                tableName: tableName,
                condition: condition,
                version: DocumentVersion.GenerateNew());
        }

        private static DbRowsAddedPollerFilter ToFilterModel(DbRowsAddedPollerFilterDto filterDto)
        {
            return new DbRowsAddedPollerFilter();
        }

        /// <summary>
        /// A null model throws. Otherwise an empty filter DTO is returned, because no filter
        /// settings are copied.
        /// </summary>
        private static DbRowsAddedPollerFilterDto ToFilterDto(DbRowsAddedPollerFilter model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var n = new DbRowsAddedPollerFilterDto();

            return n;
        }

        /// <summary>
        /// IsRead maps to Read and IsUnRead maps to Unread. A state that reports neither throws
        /// NotSupportedException.
        /// </summary>
        private static ReadStateDto MappingFactory(ReadState arg)
        {
            if (arg.IsRead)
            {
                return ReadStateDto.Read;
            }

            if (arg.IsUnRead)
            {
                return ReadStateDto.Unread;
            }


            throw new NotSupportedException($"ReadState {arg} is not supported");
        }

        /// <summary>
        /// Checks run in the order Any, NoneOrImages, NonImage, WithoutAttachments, and the first
        /// match wins. WithoutAttachments maps to the DTO value None. A state matching none of them
        /// throws.
        /// </summary>
        private static AttachmentStateDto MappingFactory(AttachmentState arg)
        {
            if (arg.IsAny)
            {
                return AttachmentStateDto.Any;
            }

            if (arg.IsNoneOrImages)
            {
                return AttachmentStateDto.NoneOrImages;
            }

            if (arg.IsNonImage)
            {
                return AttachmentStateDto.NonImage;
            }

            if (arg.IsWithoutAttachments)
            {
                return AttachmentStateDto.None;
            }

            throw new NotSupportedException(
                $"{nameof(AttachmentStateDto)} {arg} is not supported"
            );
        }

        /// <summary>
        /// Produces an update request that mirrors a stored configuration, for example to prefill
        /// an edit. A null configuration throws. The connector name option is turned into its
        /// string form, or null when absent. Notes are handled the same way. The filter and
        /// condition go through the same converters used for responses, so their exceptions apply
        /// here too.
        /// </summary>
        public static UpdateDbRowsAddedPollerTriggerRequestDto ToUpdateRequestDto(
            DbRowsAddedPollerConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return new UpdateDbRowsAddedPollerTriggerRequestDto()
            {
                PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.PollingInterval),
                Filter = ToFilterDto(configuration.Filter),
                Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
                ConnectorName = OptionExt.OptionMap(configuration.ConnectorName, x => x.AsString()).AsNullableString(),
                Notes = configuration.Notes.AsNullableString(),
                Condition = ToConditionDto(configuration.Condition),
                TableName = configuration.TableName
            };
        }

        public static DbRowsAddedPollerTriggerDto ToDto(TriggerSegmentDto segments, DbRowsAddedPollerConfiguration config,
            TriggerDataModel triggerDataModel)
        {
            // The filter is included only when segments carries the Filter flag; otherwise it is
            // null. Every other member is always filled. The status is derived from the trigger
            // data model wrapped as a present option, and the condition is converted on every
            // call, so an unsupported condition makes the whole response throw.
            var t = new DbRowsAddedPollerTriggerDto()
            {
                PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(config.PollingInterval),
                Filter = segments.HasFlag(TriggerSegmentDto.Filter) ? ToFilterDto(config.Filter) : null,
                Switch = TriggerSwitchDtoMapper.ToDto(config.Switch),
                Connector = TriggerConnectorDtoMapper.ToDto(config.ConnectorName),
                Description = config.Description,
                Notes = config.Notes.AsNullableString(),
                TriggerId = config.Id.AsString(),
                Status = TriggerStatusDtoMapper.ToListenerStatusDto(Microsoft.FSharp.Core.FSharpOption<TriggerDataModel>.Some(triggerDataModel)),
                TableName = config.TableName,
                Condition = ToConditionDto(config.Condition)
            };

            return t;
        }


        /// <summary>
        /// Seven column types map one-to-one: Number becomes FLOAT, Date becomes DATE_ONLY,
        /// DateTime becomes DATE_TIME, and the rest keep matching names. Any value outside these
        /// cases, for example an integer cast to the enum, throws UnsupportedEnumValueException.
        /// </summary>
        private static DbColumnDataTypeDto ToDto(DbColumnType columnType)
        {
            switch (columnType)
            {
                case DbColumnType.Boolean:
                    return DbColumnDataTypeDto.BOOLEAN;

                case DbColumnType.Date:
                    return DbColumnDataTypeDto.DATE_ONLY;

                case DbColumnType.DateTime:
                    return DbColumnDataTypeDto.DATE_TIME;

                case DbColumnType.Number:
                    return DbColumnDataTypeDto.FLOAT;

                case DbColumnType.Integer:
                    return DbColumnDataTypeDto.INTEGER;

                case DbColumnType.Text:
                    return DbColumnDataTypeDto.TEXT;

                case DbColumnType.Unknown:
                    return DbColumnDataTypeDto.UNKNOWN;

                default:
                    throw new UnsupportedEnumValueException(columnType);
            }
        }

        /// <summary>
        /// The exact inverse of the private mapping above. Converting any of the seven listed types
        /// to the DTO and back returns the same value. For example, FLOAT becomes Number, which
        /// maps back to FLOAT. Unlisted values throw.
        /// </summary>
        public static DbColumnType ToModel(DbColumnDataTypeDto columnType)
        {
            switch (columnType)
            {
                case DbColumnDataTypeDto.BOOLEAN:
                    return DbColumnType.Boolean;

                case DbColumnDataTypeDto.DATE_ONLY:
                    return DbColumnType.Date;

                case DbColumnDataTypeDto.DATE_TIME:
                    return DbColumnType.DateTime;

                case DbColumnDataTypeDto.FLOAT:
                    return DbColumnType.Number;

                case DbColumnDataTypeDto.INTEGER:
                    return DbColumnType.Integer;

                case DbColumnDataTypeDto.TEXT:
                    return DbColumnType.Text;

                case DbColumnDataTypeDto.UNKNOWN:
                    return DbColumnType.Unknown;

                default:
                    throw new UnsupportedEnumValueException(columnType);
            }
        }

        /// <summary>
        /// Copies the column name and converts its data type through the private overload. A column
        /// whose type falls outside the seven handled cases makes this throw.
        /// </summary>
        public static DbColumnDto ToDto(DbColumn column) => new DbColumnDto()
        {
            Name = column.Name,
            DataType = ToDto(column.DataType),
        };
    }
}
