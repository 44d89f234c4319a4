/*
 * Builds metric and shared-memory DTOs and turns metric DTOs into catalog create, update and patch
 * requests. ToKeylistDto pages shared-memory records through ToRecordDto, which classifies each
 * cell's value type. The request builders copy DTO fields and attach the caller's user name and
 * initiator context. ToUpdateMetricDto goes the other way, reading a catalog entity back into an
 * editable DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.MutableStates;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class MetricsDtoBuilder
    {
        /// <summary>
        /// HasMore is true when the list holds more records than the limit. For example, limit 10
        /// with 11 records gives 10 items and HasMore true. A list of exactly 10 gives HasMore
        /// false.
        /// </summary>
        public static MetricsKeylistDto ToKeylistDto(List<SharedMemoryListRecord> states, int limit) =>
            new MetricsKeylistDto
            {
                HasMore = states.Count > limit,
                Items = states
                    .Take(limit)
                    .Select(ToRecordDto)
                    .ToList()
            };

        public static SharedMemoryRecordDto ToRecordDto(SharedMemoryListRecord record)
        {
            var type = SharedMemoryRecordDto.ValueTypes.Unknown;

            // Nothing is tested through IsNothing before the type switch, so it never reaches the
            // default branch.
            if (record.Value.IsNothing)
            {
                type = SharedMemoryRecordDto.ValueTypes.Nothing;
            }
            else
            {
                switch (record.Value)
                {
                    case Morph.FSContracts.Cell.Boolean:
                        type = SharedMemoryRecordDto.ValueTypes.Boolean;
                        break;
                    case Morph.FSContracts.Cell.Error:
                        type = SharedMemoryRecordDto.ValueTypes.Error;
                        break;
                    case Morph.FSContracts.Cell.Number:
                        type = SharedMemoryRecordDto.ValueTypes.Number;
                        break;
                    case Morph.FSContracts.Cell.Text:
                        type = SharedMemoryRecordDto.ValueTypes.Text;
                        break;
                    default:
                        // A cell kind other than Nothing, Boolean, Error, Number or Text throws
                        // instead of staying Unknown, so Unknown is never returned.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return new SharedMemoryRecordDto
            {
                Key = record.Key,
                DisplayValue = record.Value.ToString()!,
                ValueType = type
            };
        }

        /// <summary>
        /// Copies the DTO fields as given, with no validation. ParentId and InitialValue appear
        /// only in creation.
        /// </summary>
        public static CreateMetricEntityRequest ToCreateMetricRequest(MetricsDto dto, string userName, InitiatorContext initiatorContext)
            => new CreateMetricEntityRequest
            {
                DisplayName = dto.DisplayName,
                ParentId = dto.ParentId,
                Description = dto.Description,
                KeyName = dto.KeyName,
                InitialValue = dto.InitialValue,
                InitiatorContext = initiatorContext,
                UserName = userName,
            };

        /// <summary>
        /// Targets the metric by id. The patch variant below carries the already loaded entity
        /// instead.
        /// </summary>
        public static UpdateMetricEntityRequest ToUpdateMetricRequest(
            Guid id,
            UpdateMetricsDto dto,
            string userName,
            InitiatorContext initiatorContext) => new UpdateMetricEntityRequest
        {
            Id = id,
            Description = dto.Description,
            KeyName = dto.KeyName,
            DisplayName = dto.DisplayName,
            InitiatorContext = initiatorContext,
            UserName = userName,
        };

        /// <summary>
        /// Takes the same DTO fields as the update request, but is keyed by the entity object
        /// instead of an id.
        /// </summary>
        public static PatchMetricEntityRequest ToPatchMetricRequest(
            CatalogEntity entity,
            UpdateMetricsDto dto,
            string userName,
            InitiatorContext initiatorContext) => new PatchMetricEntityRequest
        {
            Entity = entity,
            Description = dto.Description,
            KeyName = dto.KeyName,
            DisplayName = dto.DisplayName,
            InitiatorContext = initiatorContext,
            UserName = userName,
        };

        public static UpdateMetricsDto ToUpdateMetricDto(CatalogEntity entity)
        {
            // Only entities whose ResultDetail is a CatalogMetricResult are accepted. The metric's
            // ValuePath becomes the DTO's KeyName.
            if (entity.ResultDetail is not CatalogMetricResult metricResult)
            {
                throw new ArgumentException("Entity is not a metric", nameof(entity));
            }

            return new UpdateMetricsDto
            {
                DisplayName = entity.DisplayName,
                Description = entity.ShortDescription,
                KeyName = metricResult.ValuePath
            };
        }
    }
}
