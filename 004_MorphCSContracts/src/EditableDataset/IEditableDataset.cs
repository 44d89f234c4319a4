/*
 * Defines an editable grid of cells where each edit takes an argument struct, undo and redo report
 * availability and counts, and row inserts, row removals and cell-range inserts run
 * asynchronously. Reads use GetCell, column names and metadata, or LockModelForReading, which
 * passes an IEditableDatasetModelView to a callback.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset
{
    public interface IEditableDataset
    {
        bool CanRedo { get; }

        bool CanUndo { get; }

        bool IsProcessingEdit { get; }

        int Length { get; }

        int Width { get; }

        int RedoCount { get; }

        int UndoCount { get; }

        Task<bool> Redo(CancellationToken token);

        Task<bool> Undo(CancellationToken token);

        /// <summary>
        /// Column index comes first, then row.
        /// </summary>
        Cell GetCell(int col, int row);

        void ModifyCell(ModifyCellArgs args);
        
        MetaColumn[] GetColumnMetadata();
        
        string[] GetColumnNames();

        Task InsertCellRange(InsertCellsArgs args, CancellationToken token);

        void InsertColumns(InsertColumnsArgs args);

        Task InsertRows(InsertRowsArgs args, CancellationToken token);

        void MoveColumns(MoveColumnRangeArgs args);

        void MoveRows(MoveRowRangeArgs args);

        void RemoveColumns(RemoveColumnsArgs args);

        Task RemoveRows(RemoveRowsArgs args, CancellationToken token);

        void RenameColumn(RenameColumnArgs args);

        void LockModelForReading(Action<IEditableDatasetModelView> accessor);
        
        Field[] ToFields(CancellationToken token);
    }
}
