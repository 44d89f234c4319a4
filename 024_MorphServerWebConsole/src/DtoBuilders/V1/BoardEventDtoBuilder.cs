/*
 * Turns a board event into the single DTO shape sent to clients. Only the fields for that event's
 * kind are filled, and the event's logical clock is always copied. A snapshot carries the whole
 * board, value updates carry metric and state lists, and dataset file changes carry the ids of
 * sections to refresh. The catalog DTO builder converts the individual values.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.Dto.Boards;

namespace Morph.Server.WebConsole.DtoBuilders.V1;
public static class BoardEventDtoBuilder
{
    /// <summary>
    /// A null event matches no type pattern, so it reaches the default branch and throws
    /// ArgumentOutOfRangeException rather than ArgumentNullException.
    /// </summary>
    public static BoardEventDto ToDto( BoardEvent boardEvent)
    {
        switch (boardEvent)
        {
            case BoardEvent.Snapshot s:
                return new BoardEventDto
                {
                    Snapshot = BoardsDtoBuilder.ToDto( s.Board ),
                    LogicalClock = boardEvent.LogicalClock,
                };

            // Metric values keyed by metric id and shared-memory values keyed by shared-memory key
            // go into one list. Each entry sets only MetricId or only SharedMemoryKey, and metric
            // entries come first. For example, two metric updates plus one shared-memory value
            // give a three-item array.
            case BoardEvent.MetricOrStateValuesUpdated mStateUpdates:
                var metricValues = mStateUpdates.MetricValues
                    .Select(metricValue => new BoardMetricValuesUpdateDto
                    {
                        MetricId = metricValue.Item1,
                        Value = CatalogDtoBuilder.ToComputedMetricDto(metricValue.Item2)
                    })
                    .ToList();
                metricValues.AddRange(
                    mStateUpdates.SharedMemoryValues
                    .Select(sharedMemoryValue => new BoardMetricValuesUpdateDto
                    {
                       SharedMemoryKey = sharedMemoryValue.Item1,
                       Value = CatalogDtoBuilder.ToComputedMetricDto(sharedMemoryValue.Item2)
                    })
                );

                // States are merged the same way: StateId entries first, then entries keyed by
                // SharedMemoryKey.
                var stateValues = mStateUpdates.StateValues
                    .Select(stateValue => new BoardStateValuesUpdateDto
                    {
                        StateId = stateValue.Item1,
                        Value = CatalogDtoBuilder.ToComputedStateDto(stateValue.Item2)
                    })
                    .ToList();
                stateValues.AddRange(
                    mStateUpdates.SharedMemoryStateValues
                    .Select(sharedMemoryState => new BoardStateValuesUpdateDto
                    {
                        SharedMemoryKey = sharedMemoryState.Item1,
                        Value = CatalogDtoBuilder.ToComputedStateDto(sharedMemoryState.Item2)
                    })
                );

                return new BoardEventDto
                {
                    MetricValues = metricValues.ToArray(),
                    StateValues = stateValues.ToArray(),
                    LogicalClock = boardEvent.LogicalClock,
                };

            // A changed file can list several section ids. Distinct makes sure a section touched
            // by several files is refreshed once, so files with sections {A, B} and {B} yield A
            // and B.
            case BoardEvent.DatasetFilesChanged datasetFilesChanged:
                var refreshes = datasetFilesChanged.FilesChanged
                    .SelectMany(fileChange => fileChange.SectionIds)
                    .Distinct()
                    .Select(fileId => new BoardSectionRefreshedDto { SectionId = fileId });

                return new BoardEventDto
                {
                    SectionsRefreshed = refreshes.ToArray(),
                    LogicalClock = datasetFilesChanged.LogicalClock
                };

            default:
                throw new ArgumentOutOfRangeException( nameof(boardEvent) );
        }
    }
}
