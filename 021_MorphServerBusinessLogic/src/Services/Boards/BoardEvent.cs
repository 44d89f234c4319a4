/*
 * Defines the kinds of event sent about a board, each carrying a LogicalClock value set by its
 * constructor. They are a full board snapshot, a batch of computed metric and state values keyed
 * either by Guid or by shared memory key string, and a list of changed dataset files together with
 * the ids of the sections that use them.
 */
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Catalog;


namespace Morph.Server.BusinessLogic.Services.Boards;

public abstract class BoardEvent
{
    public class Snapshot : BoardEvent
    {
        public BoardEntity Board { get; }

        public Snapshot(
            BoardEntity board,
            long logicalClock)
        {
            Board = board;
            LogicalClock = logicalClock;
        }
    }
    
    public class MetricOrStateValuesUpdated : BoardEvent
    {
        /// <summary>
        /// Each tuple pairs a Guid with a computed metric; SharedMemoryValues pairs a string key
        /// with one instead.
        /// </summary>
        public Tuple<Guid, CatalogEntityComputedMetric>[] MetricValues { get; }
        public Tuple<string, CatalogEntityComputedMetric>[] SharedMemoryValues { get; }
        
        public Tuple<Guid, CatalogEntityComputedState>[] StateValues { get; }
        public Tuple<string, CatalogEntityComputedState>[] SharedMemoryStateValues { get; }

        public MetricOrStateValuesUpdated(
            Tuple<Guid, CatalogEntityComputedMetric>[] metricValues, 
            Tuple<string, CatalogEntityComputedMetric>[] sharedMemoryValues,
            Tuple<Guid, CatalogEntityComputedState>[] stateValues,
            Tuple<string, CatalogEntityComputedState>[] sharedMemoryStateValues,
            long logicalClock)
        {
            // Null arrays become empty ones, so readers can enumerate all four collections without
            // checking for null.
            SharedMemoryValues = sharedMemoryValues ?? Array.Empty<Tuple<string, CatalogEntityComputedMetric>>();
            MetricValues = metricValues ?? Array.Empty<Tuple<Guid, CatalogEntityComputedMetric>>();
            StateValues = stateValues ?? Array.Empty<Tuple<Guid, CatalogEntityComputedState>>();
            SharedMemoryStateValues = sharedMemoryStateValues ?? Array.Empty<Tuple<string, CatalogEntityComputedState>>();
            LogicalClock = logicalClock;
        }
    }

    public class DatasetFilesChanged : BoardEvent
    {
        /// <summary>
        /// Holds one dataset path together with the ids of the sections that are affected when that
        /// file changes.
        /// </summary>
        public class FileChange
        {
            public FileChange(
                string datasetPath, 
                List<Guid> sectionIds)
            {
                DatasetPath = datasetPath;
                SectionIds = sectionIds;
            }

            public string DatasetPath { get; }
            public List<Guid> SectionIds { get; }
        }
        public DatasetFilesChanged(
            FileChange[] filesChanged,
            long logicalClock)
        {
            FilesChanged = filesChanged;
            LogicalClock = logicalClock;
        }

        public FileChange[] FilesChanged { get; }
    }

    /// <summary>
    /// It has a public setter, so the value can be reassigned after construction.
    /// </summary>
    public long LogicalClock { get; set; }
}
