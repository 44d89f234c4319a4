/*
 * Holds an editable table as an array of ColumnData structs, each a name, its metadata and one
 * cell array. The constructor builds them by decompressing Field objects, and ToFields turns them
 * back into Field objects. Row edits replace or mutate every column's cell array, while column
 * edits replace columnsData; the row count is read from the first column, so all columns are kept
 * at one length. Column names are mirrored in a ColumnNameGenerator that removals release and that
 * inserts, restores and renames claim. Removing and clearing methods return what they took out in
 * the shapes that RestoreColumnData, InsertManyRows, FillColumns and FillRows accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel : IEditableDatasetModelView
    {
        /// <summary>
        /// Must stay in step with the names in columnsData, because IsNameInUse and the unique-name
        /// methods answer from the generator alone, not from the columns.
        /// </summary>
        ColumnNameGenerator columnNameGenerator;
        /// <summary>
        /// ColumnData is a struct, so a name change has to be written through columnsData[i]. A
        /// copied element still shares the same Cells array, so cell writes through a copy reach
        /// the table.
        /// </summary>
        ColumnData[] columnsData;

        public EditableDatasetModel(Field[] fields)
        {
            // AsOrdered keeps the parallel decompression in input order, so column i comes from
            // fields[i].
            this.columnsData = fields.AsParallel().AsOrdered().Select(field => new ColumnData
            {
                Name = field.Name,
                MetaColumn = field.MetaColumn,
                Cells = Compression.decompress(System.Threading.CancellationToken.None, field.Column)
            }).ToArray();
            // Seeds the generator with the existing names so later inserts and renames avoid them.
            columnNameGenerator = new ColumnNameGenerator(columnsData.Select(column => column.Name).ToArray());
        }

        public int Width => columnsData.Length;
        /// <summary>
        /// Every column is assumed to have the length of column 0; with no columns the table
        /// reports zero rows.
        /// </summary>
        public int Length => columnsData.Length == 0 ? 0 : columnsData[0].Cells.Length;

        /// <summary>
        /// Builds a blank column of the current Length filled with Cell.Nothing and fresh metadata;
        /// the name is not registered here.
        /// </summary>
        ColumnData toColumnData(string columnName)
        {
            var cells = new Cell[Length];
            var scells = cells.AsSpan();
            for (int i = 0; i < scells.Length; i++)
            {
                scells[i] = Cell.Nothing;
            }
            return new ColumnData
            {
                Name = columnName,
                Cells = cells,
                MetaColumn = new MetaColumn(columnName)
            };
        }
        /// <summary>
        /// Position may equal Length to append at the end. A negative Count is treated as 0, and
        /// the call then does nothing; otherwise each column gets a new, longer cell array.
        /// </summary>
        public void InsertRows(InsertRowsArgs args)
        {
            if (args.Position < 0 || args.Position > Length)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }
            args.Count = Math.Max(args.Count, 0);

            if (args.Count == 0) return;
            for (int i = 0; i < columnsData.Length; i++)
            {
                insertCellsIntoColumn(ref columnsData[i].Cells, ref args);
            }
        }
        /// <summary>
        /// Position must be an existing row, and the range is cut at the table end. Example: Length
        /// 10, Position 8 and Count 5 give seenEnd 10 and subLength 2, so rows 8 and 9 go. The
        /// result is indexed as [column][offset in range].
        /// </summary>
        public Cell[][] RemoveRows(RemoveRowsArgs args)
        {
            var length = Length;
            if (args.Position < 0 || args.Position >= length)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }
            args.Count = Math.Max(args.Count, 0);

            //get subdata
            var start = args.Position;
            var end = args.Position + args.Count;
            var seenEnd = Math.Min(end, length);
            var subLength = seenEnd - start;
            var removed = new Cell[columnsData.Length][];
            for (int i = 0; i < columnsData.Length; i++)
            {
                removed[i] = new Cell[subLength];
            }
            var doArgs = (
                Start: start,
                SubLength: subLength,
                SeenEnd: seenEnd,
                Removed: removed
            );
            for (int i = 0; i < columnsData.Length; i++)
            {
                removeRowsFromColumn(i, ref columnsData[i].Cells, ref doArgs);
            }
            return removed;
        }
        /// <summary>
        /// Removes an arbitrary set of rows in one pass. Indices outside the table are dropped and
        /// repeats collapse in the HashSet. Each removed row is returned with its original
        /// position, in ascending order. Example: Length 5 with indices {1, 3, 3, 9} keeps {1, 3},
        /// leaving three rows.
        /// </summary>
        public (int Position, Cell[] Row)[] RemoveSelectedRows(RemoveSelectedRowsArgs args)
        {
            if (args.RowIndices == null || args.RowIndices.Count == 0) return Array.Empty<(int, Cell[])>();
            var current = Length;

            var rowIndices = args.RowIndices.Where(i => i >= 0 && i < current).ToHashSet();
            if (rowIndices.Count == 0) return Array.Empty<(int, Cell[])>();


            var newLength = current - rowIndices.Count;
            var removedRows = new List<(int position, Cell[] row)>(rowIndices.Count);
            var newColumnsData = new ColumnData[columnsData.Length];
            // Each new struct copies the name and metadata but gets a fresh cell array, so the old
            // arrays stay readable until the swap.
            for (int c = 0; c < columnsData.Length; c++)
            {
                newColumnsData[c] = columnsData[c];
                newColumnsData[c].Cells = new Cell[newLength];
            }
            // Next write slot in the new arrays; it advances only for kept rows.
            var column_q_position = 0;
            var oldCells = Width;
            for (int old_p = 0; old_p < current; old_p++)
            {
                if (rowIndices.Contains(old_p))
                {
                    var removedRow = new Cell[oldCells];
                    removedRows.Add(
                        (
                            old_p,
                            removedRow
                        )
                    );
                    for (int old_c = 0; old_c < columnsData.Length; old_c++)
                    {
                        removedRow[old_c] = columnsData[old_c].Cells[old_p];
                    }
                }
                else
                {
                    for (int old_c = 0; old_c < columnsData.Length; old_c++)
                    {
                        newColumnsData[old_c].Cells[column_q_position] = columnsData[old_c].Cells[old_p]; ;
                    }
                    column_q_position++;
                }
            }
            // The table is swapped only after every row has been copied.
            columnsData = newColumnsData;
            return removedRows.ToArray();
        }

        /// <summary>
        /// Splices a block of whole columns in at position, which must lie in 0..Width. Example:
        /// [A, B, C] with [X, Y] at 1 gives [A, X, Y, B, C]. Names are not registered here; the
        /// callers do that.
        /// </summary>
        void insertCellsIntoColumn(ColumnData[] oldColumnsData, int position)
        {
            if (oldColumnsData == null || oldColumnsData.Length == 0) return;

            var insertI = position;
            var newColumnsLenIncrement = oldColumnsData.Length;

            var newColumnsLen = columnsData.Length;
            var newColumnsData = new ColumnData[newColumnsLen + newColumnsLenIncrement];
            {
                var start_sep_end = Math.Min(newColumnsLen, insertI);
                for (int i = 0; i < start_sep_end; i++)
                {
                    newColumnsData[i] = columnsData[i];
                }
            }
            var start_oldLen_i = insertI;
            for (int i_oldNewColInsert = 0; i_oldNewColInsert < newColumnsLenIncrement; i_oldNewColInsert++)
            {
                newColumnsData[start_oldLen_i] = oldColumnsData[i_oldNewColInsert];
                start_oldLen_i++;
            }
            {
                var sep_oldLen_i = insertI;
                for (var i = sep_oldLen_i; i < newColumnsLen; i++)
                {
                    newColumnsData[start_oldLen_i] = columnsData[i];
                    start_oldLen_i++;
                }
            }
            columnsData = newColumnsData;
        }



        /// <summary>
        /// Names are registered as given, without a collision check, and the block goes back in at
        /// position; this accepts the array that RemoveColumns returns.
        /// </summary>
        public void RestoreColumnData(ColumnData[] newData, int position)
        {
            for (int i = 0; i < newData.Length; i++)
            {
                columnNameGenerator.AddNameIndexAsUsed(newData[i].Name);
            }
            insertCellsIntoColumn(newData, position);
        }
        public void RestoreColumnData((int Position,ColumnData ColData)[] data)
        {
            foreach (var item in data)
            {
               columnNameGenerator.AddNameIndexAsUsed(item.ColData.Name);
            }
            // Positions index the final, longer array, and ToDictionary throws on a repeated
            // position. Example: current [A, C] with [(1, B)] yields [A, B, C], the free slots
            // taking the current columns in order.
            var newPositionToOldColData = data.ToDictionary(k => k.Position, v => v.ColData);
            {
                var length = data.Length;
                var newColumnsData = new ColumnData[columnsData.Length + length];
                var j = 0;
                for (int i = 0; i < newColumnsData.Length; i++)
                {
                    if (newPositionToOldColData.TryGetValue(i, out var old))
                    {
                        newColumnsData[i] = old;
                    }
                    else
                    {
                        newColumnsData[i] = columnsData[j];
                        j++;
                    }
                }
                columnsData = newColumnsData;
            }
        }

        /// <summary>
        /// Positions index the final row numbering, which is what RemoveSelectedRows returns: its
        /// ascending original positions land back where they were. Each row array needs at least
        /// Width cells, and a repeated position makes ToDictionary throw.
        /// </summary>
        public void InsertManyRows((int Position, Cell[] Row)[] rows)
        {
            if (rows == null ||  rows.Length == 0) return;
            var incremntRows = rows.Length;
            var newCellsPerColumn = Length + incremntRows;
            var newRowIndexToValue = rows.ToDictionary(k => k.Position, v => v.Row);
            for (var c = 0; c < columnsData.Length; c++)
            {
                insertCellsIntoColumn(c, ref columnsData[c].Cells, ref newCellsPerColumn, ref newRowIndexToValue);
            }
        }

        void insertCellsIntoColumn(int column, ref Cell[] oldColumn, ref int newCellsCountPerColumn_New, ref Dictionary<int, Cell[]> newRowIndexToValue)
        {
            // Walks the new column: a slot named in the map takes that row's cell for this column,
            // and any other slot takes the next old cell.
            var newColumn = new Cell[newCellsCountPerColumn_New];

            var oldCol_position = 0;
            for (int newColCell_p = 0; newColCell_p < newColumn.Length; newColCell_p++)
            {
                if (newRowIndexToValue.TryGetValue(newColCell_p, out var newRow))
                {
                    newColumn[newColCell_p] = newRow[column];
                }
                else
                {
                    newColumn[newColCell_p] = oldColumn[oldCol_position];
                    oldCol_position++;
                }
            }
            oldColumn = newColumn;
        }

        /// <summary>
        /// Position may equal Width to append. The names come from GetUniqueNames, which records
        /// them in the generator before the columns are inserted, and the new columns are filled
        /// with Cell.Nothing.
        /// </summary>
        public void InsertColumns(InsertColumnsArgs args)
        {
            if (args.Position < 0 || args.Position > Width)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }
            if (args.Count <= 0) return;
            var insertI = args.Position;
            var newColumnsLenIncrement = args.Count;
            var newColumnsData = new ColumnData[newColumnsLenIncrement];



            var UniqueColumnNameList = columnNameGenerator.GetUniqueNames(Text.NewColumnDefaultName, newColumnsLenIncrement);

            for (int i = 0; i < newColumnsLenIncrement; i++)
            {
                newColumnsData[i] = toColumnData(UniqueColumnNameList[i]);
            }

            insertCellsIntoColumn(newColumnsData, insertI);
        }
        public void InsertColumnsWithCells(InsertColumnsWithCellsArgs args)
        {
            if (args.Position < 0 || args.Position > Width)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }
            if (args.Count <= 0) return;
            // Only the first Count entries are checked for null cells.
            for (int i = 0; i < args.Count; i++)
            {
                if (args.Columns[i].Item2 == null)
                    throw new EditValidationException(Text.VariableCantBeNull);
            }
            var insertI = args.Position;
            var newColumnsLenIncrement = args.Count;
            var newColumnsData = new ColumnData[newColumnsLenIncrement];

            // Each requested name is kept if free; otherwise GetUniqueName replaces it with a
            // fresh index on its base. Either way the name is recorded.
            var UniqueListOfNames = args.Columns.Select(toUniqueName).ToArray();

            var rowsCount = Length;
            // The longest incoming column sets the row count. If it exceeds Length, every existing
            // column is first extended with Cell.Nothing rows at the end.
            for (int i = 0; i < args.Columns.Length; i++)
            {
                var tuple = args.Columns[i];
                var cells = tuple.Item2;
                var cellsLen = cells.Length;
                rowsCount = cellsLen > rowsCount ? cellsLen : rowsCount;
            }
            if (rowsCount > Length)
                InsertRows(new InsertRowsArgs() { Position = Length, Count = rowsCount - Length }); //extend cells on all columns to required lenght

            for (int i = 0; i < newColumnsLenIncrement; i++)
            {
                var columnCells = args.Columns[i].Item2;
                // With no columns, Length stays 0 even after InsertRows, so toColumnData would
                // size each column to itself; padding to rowsCount here keeps all new columns
                // equal. Example: no columns and inputs of 2 and 5 cells give two 5-cell columns.
                // Width does not change inside this loop, because insertion happens after it.
                if (Width == 0)
                    columnCells = columnCells.Concat(Enumerable.Repeat(Cell.Nothing, rowsCount - columnCells.Length)).ToArray();
                newColumnsData[i] = toColumnData(UniqueListOfNames[i], columnCells);
            }

            insertCellsIntoColumn(newColumnsData, insertI);
        }
        /// <summary>
        /// Removes a contiguous range of columns and releases the names of those taken out; a Count
        /// of 0 or less removes nothing.
        /// </summary>
        public ColumnData[] RemoveColumns(RemoveColumnsArgs args)
        {
            if (args.Count <= 0) return Array.Empty<ColumnData>();
            var start = args.Position;
            var end = args.Position + args.Count;
            var len = columnsData.Length;

            // When the range is out of bounds, Clamp cuts end to Width but keeps a negative start,
            // so Position -2 with Count 3 removes only column 0. FailWithException throws. Any
            // other behavior leaves the range as is, and only existing indices match the filter.
            var behave_OutOfBoundsRange = len < end || args.Position < 0;
            if (behave_OutOfBoundsRange)
            {
                //handle other behaviors...
                switch (args.Behavior)
                {
                    case OnEditOutOfBoundsBehaviour.Clamp:
                        if (len < end)
                            end = len;
                        break;
                    case OnEditOutOfBoundsBehaviour.FailWithException:
                        throw new EditValidationException(Text.OutOfIndexError);
                }
            }

            bool remove(int i) => i >= start && i < end;
            var removed = columnsData.Where((col, i) => remove(i)).ToArray();
            for (int i = 0; i < removed.Length; i++)
            {
                columnNameGenerator.RemoveFromUsedNamesList(removed[i].Name);
            }
            columnsData = columnsData.Where((col, i) => !remove(i)).ToArray();

            return removed;
        }
        /// <summary>
        /// Indices that match no column are ignored. The result lists the removed columns with
        /// their original positions in ascending order, the shape that RestoreColumnData takes
        /// back, and their names are released.
        /// </summary>
        public (int Position, ColumnData ColData)[] RemoveSelectedColumns(RemoveSelectedColumnsArgs doArgs)
        {
            if (doArgs.ColumnIndices == null || doArgs.ColumnIndices.Count == 0)
                return Array.Empty<(int, ColumnData)>();



            var start = doArgs.ColumnIndices;

            var removed = new List<(int position, ColumnData colData)>(start.Count);
            for (int i = 0; i < columnsData.Length; i++)
            {
                if (start.Contains(i))
                {
                    removed.Add((i, columnsData[i]));
                }
            }
            foreach (var item in removed)
            {
                columnNameGenerator.RemoveFromUsedNamesList(item.colData.Name);
            }
            columnsData = columnsData.Where((_, i) => !start.Contains(i)).ToArray();

            return removed.ToArray();
        }
        /// <summary>
        /// Copies each selected column's cells into the result, then overwrites the column in place
        /// with Cell.Nothing, keeping the same array. Indices outside the table are ignored.
        /// </summary>
        public (int Position, Cell[] Cells)[] ClearSelectedColumns(ClearSelectedColumnsArgs doArgs)
        {
            if (doArgs.ColumnIndices == null || doArgs.ColumnIndices.Count == 0)
                return Array.Empty<(int, Cell[])>();

            var indices = doArgs.ColumnIndices;

            var cleared = new List<(int position, Cell[] colData)>(indices.Count);
            var divLen = Length;
            for (int i = 0; i < columnsData.Length; i++)
            {
                if (indices.Contains(i))
                {
                    var buff = (i,new Cell[divLen]);
                    var columnCells = columnsData[i].Cells.AsSpan();
                    columnCells.CopyTo(buff.Item2);
                    cleared.Add(buff);

                    for (int j = 0; j < divLen; j++)
                    {
                        columnCells[j] = Cell.Nothing;
                    }
                }
            }
            return cleared.ToArray();
        }
        /// <summary>
        /// Copies each given cell array over the start of its column in place, leaving the later
        /// cells untouched when the array is shorter. An invalid index throws
        /// IndexOutOfRangeException, and columns already filled stay written.
        /// </summary>
        public void FillColumns((int colIndex, Cell[] columnCells)[] columns)
        {
            if(columns == null || columns.Length  == 0) return;
            for (int i = 0; i < columns.Length; i++)
            {
                var colIndex = columns[i].colIndex;
                var data_sDataSetCell = columns[i].columnCells.AsSpan();
                if (colIndex < 0 || colIndex >= Width) throw new IndexOutOfRangeException(Text.OutOfIndexError);
                var data_sDataModelCell = columnsData[colIndex].Cells.AsSpan();
                // Span CopyTo throws if the incoming array is longer than the column.
                data_sDataSetCell.CopyTo(data_sDataModelCell);
            }
        }
        
        

        /// <summary>
        /// For each valid index, collects the row across all columns and sets those cells to
        /// Cell.Nothing in place; invalid indices are skipped. The result follows the enumeration
        /// order of RowIndices.
        /// </summary>
        public (int RowIndex, Cell[] RowCells)[] ClearSelectedRows(ClearSelectedRowsArgs doArgs)
        {
            if (doArgs.RowIndices == null || doArgs.RowIndices.Count == 0)
                return Array.Empty<(int, Cell[])>();

            var indices = doArgs.RowIndices;

            var cleared = new List<(int rowIndex, Cell[] rearCells)>(indices.Count);
            (int Position, Cell[] Row) toAdd;
            ColumnData columnData;
            var rowCount = Length;
            var ColumnsCount = Width;
            foreach (var index in indices)
            {
                if (index < 0 || index >= rowCount) continue;

                toAdd = (index, new Cell[ColumnsCount]);
                for (int i = 0; i < columnsData.Length; i++)
                {
                    columnData = columnsData[i];
                    toAdd.Row[i] = columnData.Cells[index];
                    columnData.Cells[index] = Cell.Nothing;
                }

                cleared.Add(toAdd);
            }
            return cleared.ToArray();
        }
        /// <summary>
        /// Writes each row back across all columns in place. Rows outside the table are skipped,
        /// and each row array needs at least Width cells.
        /// </summary>
        public void FillRows((int RowIndex, Cell[] RowCells)[] rows)
        {
            if (rows == null || rows.Length == 0) return;
           var divLen = Length;
            int rowIndex;
            Cell[] rearCells;
            var colCount = Width;
            for (int i = 0; i < rows.Length; i++)
            {
                rowIndex = rows[i].RowIndex;
                rearCells = rows[i].RowCells;
                if (rowIndex < 0 || rowIndex >= divLen) continue;
                for (int j = 0; j < colCount; j++)
                {
                    this.columnsData[j].Cells[rowIndex] = rearCells[j];
                }
            }
        }
        /// <summary>
        /// The checks run in order: an unchanged name returns at once, then empty, unclean and
        /// taken names throw. The name is then sanitized. The first column with OldName releases
        /// the old name and receives the new one through GetUniqueName, so a sanitized name that
        /// collides gets a fresh index. If no column has OldName, the method throws and the
        /// generator is left unchanged.
        /// </summary>
        public void RenameColumn(RenameColumnArgs args)
        {
            var newName = args.NewName;
            if (args.OldName == args.NewName)
            {
                return;
            }
            if (string.IsNullOrEmpty(newName))
            {
                throw new EditValidationException(Text.CantBeNull);
            }
            if(Sanitizer.isCleanName(newName) == false)
            {
                throw new EditValidationException(Text.CantContainSpecialCharacters);
            }
            if (columnNameGenerator.IsNameInUse(newName))
            {
                throw new EditValidationException(Text.NameIsAlreadyUsed);
            }
            args.NewName = Sanitizer.sanitizeColumnName(args.NewName);
            for (var i = 0; i < columnsData.Length; i++)
            {
                if (columnsData[i].Name == args.OldName)
                {
                    columnNameGenerator.RemoveFromUsedNamesList(args.OldName);
                    var uniqueName = columnNameGenerator.GetUniqueName(args.NewName );
                    columnsData[i].Name = uniqueName;
                    return;
                }
            }
            throw new EditValidationException(Text.ColumnNameDoesntExist);

        }
        /// <summary>
        /// Applies the same checks as RenameColumn up to the in-use test, but returns false instead
        /// of throwing; only null, not the empty string, is rejected before isCleanName.
        /// </summary>
        public bool IsColumnNameValidAndUnused(string columnName)
        {
            if (columnName == null)
            {
                return false;
            }
            if (!Sanitizer.isCleanName(columnName))
            {
                return false;
            }
            if (columnNameGenerator.IsNameInUse(columnName))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the cell that was replaced.
        /// </summary>
        public Cell ModifyCell(ModifyCellArgs args)
        {
            if (args.Value == null)
                throw new EditValidationException(Text.VariableCantBeNull);
            return updateCell(args.Col, args.Row, args.Value);
        }
        /// <summary>
        /// The anchor cell must already exist, and Columns holds one array per target column. When
        /// extending, missing columns are appended with default names and missing rows with
        /// Cell.Nothing so that the block fits. Example: Width 3 and Col 2 with three incoming
        /// columns appends two columns; Length 4, Row 3 and RowCount 2 append one row.
        /// </summary>
        public Cell[][] InsertCellRange(InsertCellsArgs args, bool extendIfOutOfRange = true)
        {
            if (args.Col < 0 || args.Row < 0 || args.Col >= Width || args.Row >= Length)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }

            if (args.Columns == null || args.Columns.Length == 0 || args.RowCount <= 0)
            {
                return Array.Empty<Cell[]>();
            }
            if (args.AreColumnsValidAndOfEqualLenght == false)
            {
                throw new EditValidationException(Text.InvalidColumnMatrix);
            }

            var differenceInCols = Math.Max((args.Col + args.Columns.Length) - Width, 0);
            if (extendIfOutOfRange && differenceInCols > 0)
            {
                var newNames = columnNameGenerator.GetUniqueNames(Text.NewColumnDefaultName, differenceInCols);
                // Columns are added before rows, so InsertRows also lengthens the new columns.
                insertColNames(newNames);
            }

            var seenRows = Length;
            var incomingRows = args.RowCount;
            var differenceInRows = Math.Max((args.Row + incomingRows) - seenRows, 0);
            if (extendIfOutOfRange && differenceInRows > 0)
            {
                InsertRows(new InsertRowsArgs() { Position = seenRows, Count = differenceInRows });
            }

            var oldCellVals = new List<Cell[]>(differenceInCols);
            // Returns the overwritten cells, one array per written column; the list capacity is
            // only a size hint.
            SetCellValuesInRangeColumnWise(args.Col, args.Row, args.Columns, oldCellVals);
            return oldCellVals.ToArray();
        }
        /// <summary>
        /// Writes newCells[i] into column col + i starting at row, collecting the old values first
        /// when a list is given. Here newRows counts the incoming columns and newCols is the length
        /// of the first one. Columns past Width are dropped, and when that first length does not
        /// fit below row, no column is written.
        /// </summary>
        public void SetCellValuesInRangeColumnWise(int col, int row, Cell[][] newCells, List<Cell[]> collectedOldCells)
        {

            if (col < 0 || row < 0 || col >= Width || row >= Length)
            {
                throw new EditValidationException(Text.OutOfIndexError);
            }
            if (newCells == null || newCells.Length == 0)
            {
                return;
            }
            var rows = Length;
            var newRows = newCells.Length;
            var newCols = newCells[0].Length;
            for (int i = 0; i < newRows; i++)
            {
                var curCol = col + i;
                if (curCol >= columnsData.Length)
                {
                    break;
                }
                ref var columnMatrixCells = ref columnsData[curCol];

                if (rows >= row + newCols)
                {
                    var oldCells = columnMatrixCells.Cells.AsSpan(row, newCols);

                    var differentSizingCells = newCells[i].AsSpan();
                    // An incoming column shorter than newCols writes only its own length.
                    var size = Math.Min(differentSizingCells.Length, oldCells.Length);
                    differentSizingCells = differentSizingCells.Slice(0, size);
                    oldCells = oldCells.Slice(0, size);
                    collectedOldCells?.Add(oldCells.ToArray());
                    for (int j = 0; j < differentSizingCells.Length; j++)
                    {
                        // A null cell throws after its old values were collected and the earlier
                        // columns were written.
                        if (differentSizingCells[j] == null)
                            throw new NullReferenceException(Text.NotExpectingNull);
                    }
                    differentSizingCells.CopyTo(oldCells);
                }
            }
        }

        /// <summary>
        /// An Offset of 0 returns 0 before any range check. Otherwise the column range must lie
        /// inside the table, and the result is whatever Utils.BoundedBlockShift returns for
        /// columnsData.
        /// </summary>
        public int MoveColumns(MoveColumnRangeArgs args)
        {
            var end = args.Position + args.Count;
            if (args.Offset == 0) return 0;

            if (args.Position < 0 || end > columnsData.Length || args.Count <= 0) throw new EditValidationException(Text.OutOfIndexError);
            return Utils.BoundedBlockShift(columnsData, args.Position, args.Count, args.Offset);
        }
        public int MoveRows(MoveRowRangeArgs args)
        {
            // width holds the row count here.
            var width = Length;
            var end = args.Position + args.Count;
            if (args.Offset == 0) return 0;
            if (args.Position < 0 || end > width || args.Count <= 0) throw new EditValidationException(Text.OutOfIndexError);

            int? totalShift = null;
            void doShift(ref Cell[] cells, ref MoveRowRangeArgs args)
            {
                {
                    var shift = Utils.BoundedBlockShift(cells, args.Position, args.Count, args.Offset);
                    if (totalShift == null)
                    {
                        totalShift = shift;
                    }
                }
            }

            // Every column's cell array goes through Utils.BoundedBlockShift with the same
            // arguments, and only the first column's return value is kept, or 0 when there are no
            // columns.
            for (int i = 0; i < columnsData.Length; i++)
            {
                var cells = columnsData[i].Cells;
                doShift(ref cells, ref args);
            }
            return totalShift ?? 0;
        }

        /// <summary>
        /// Returns null instead of throwing for any position outside the table.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Cell GetCell(int c, int r)
        {
            if (
                c < 0 || r < 0
                || columnsData.Length == 0 || c >= columnsData.Length
                )
            {
                return null;
            }
            var columnData = columnsData[c];
            if (r >= columnData.Cells.Length)
            {
                return null;
            }
            return columnData.Cells[r];
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string[] GetColumnNames() => columnsData.Select(col => col.Name).ToArray();
        public MetaColumn[] GetColumnMetadata() => columnsData.Select(column => column.MetaColumn).ToArray();

        /// <summary>
        /// Builds one Field per column in parallel, each task writing only its own slot.
        /// Cell.Nothing cells are dropped and the rest compacted, so [a, Nothing, b] becomes two
        /// cells. Once cancellation is seen, that column's slot is left as default, so the result
        /// may hold default entries rather than throwing.
        /// </summary>
        public Field[] ToFields(System.Threading.CancellationToken token)
        {
            var itemsLen = columnsData.Length;
            var fields = new Field[itemsLen];
            System.Threading.Tasks.Parallel.For(
                0,
                itemsLen,
                i=>{
                    var column = columnsData[i];

                    var cells = column.Cells;
                    var rowCells = new Cell[cells.Length];
                    var o = 0;
                    for (int j = 0; j < cells.Length; j++)
                    {
                        if (token.IsCancellationRequested)
                            break;
                        var cellValue = cells[j];
                        //is value nothing?
                        if (cellValue != Cell.Nothing)
                        {
                            rowCells[o] = cellValue;
                            o++;
                        }
                    }
                    if (token.IsCancellationRequested == false)
                    {
                        // Shrinks the buffer to the o cells that were kept.
                        Array.Resize(ref rowCells, o);
                        fields[i] = new Field(column.Name, new UncompressedColumn(rowCells), column.MetaColumn);
                    }
                    else
                    {
                        fields[i] = default;
                    }
                });
            return fields;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        Cell updateCell(int c, int r, Cell newValue)
        {
            if (
                columnsData.Length == 0 ||
                c < 0 || c >= columnsData.Length
                || r >= Length
                )
            {
                throw new EditValidationException(Text.FormatDebugError("Column/Row",c, r));
            }
            // columnData is a copy of the struct, but its Cells array is the table's own, so the
            // write lands in the table.
            var columnData = columnsData[c];
            var oldCellValue = columnData.Cells[r];
            columnData.Cells[r] = newValue;
            return oldCellValue;
        }
        /// <summary>
        /// Appends blank columns at the end, sized to the current Length; the names are expected to
        /// be recorded already, as GetUniqueNames does.
        /// </summary>
        void insertColNames(string[] names)
        {
            //insert names in columns
            var start = columnsData.Length;
            // Resize the array to accommodate new elements
            Array.Resize(ref columnsData, columnsData.Length + names.Length);
            for (var i = 0; i < names.Length; i++)
            {
                var ii = start + i;
                columnsData[ii] = toColumnData(names[i]);
            }
        }

        /// <summary>
        /// Collects the distinct cells of one column by the HashSet equality of Cell; an invalid
        /// index gives an empty array. HashSet does not guarantee order, so the result need not
        /// follow row order.
        /// </summary>
        public Cell[] GetUniqueCells(int c)
        {
            if (columnsData.Length == 0 ||
                c < 0 || c >= columnsData.Length)
            {
                return Array.Empty<Cell>();
            }
            var uniqueValues = new HashSet<Cell>(1 + (columnsData.Length / 4));
            var row_cells = columnsData[c].Cells.AsSpan();
            for (int i = 0; i < row_cells.Length; i++)
            {
                Cell item = row_cells[i];
                uniqueValues.Add(item);
            }
            return uniqueValues.ToArray();
        }

        /// <summary>
        /// Example: [a, b, c] with Position 1 and Count 2 becomes [a, Nothing, Nothing, b, c]. A
        /// Position equal to the old length appends, with no tail to copy.
        /// </summary>
        static void insertCellsIntoColumn(ref Cell[] oldColumn, ref InsertRowsArgs args)
        {
            var oldColumnLength = oldColumn.Length;
            var rowsToInsert = args.Count;
            var newColumn = new Cell[oldColumnLength + rowsToInsert];

            //insert In
            oldColumn.AsSpan(0, args.Position).CopyTo(newColumn.AsSpan(0, args.Position));
            for (int i = 0; i < rowsToInsert; i++)
            {
                newColumn[args.Position + i] = Cell.Nothing;
            }
            {
                //insert Sep
                var positionOldIsSep = args.Position < oldColumnLength;
                if (positionOldIsSep)
                {
                    oldColumn.AsSpan(args.Position).CopyTo(newColumn.AsSpan(args.Position + rowsToInsert));
                }
            }
            oldColumn = newColumn;

        }
        /// <summary>
        /// Example: [a, b, c, d] with Start 1, SubLength 2 and SeenEnd 3 becomes [a, d], and [b, c]
        /// is stored in Removed[currentCol].
        /// </summary>
        static void removeRowsFromColumn(int currentCol, ref Cell[] oldColumn, ref (int Start, int SubLength, int SeenEnd, Cell[][] Removed) doArgs)
        {
            var lho = oldColumn.AsSpan(0, doArgs.Start);
            var removed = oldColumn.AsSpan(doArgs.Start, doArgs.SubLength);
            var rho = oldColumn.AsSpan(doArgs.SeenEnd);

            var newColumn = new Cell[lho.Length + rho.Length];
            lho.CopyTo(newColumn.AsSpan(0, lho.Length));
            rho.CopyTo(newColumn.AsSpan(lho.Length, rho.Length));

            removed.CopyTo(doArgs.Removed[currentCol]);

            oldColumn = newColumn;
        }
        
        /// <summary>
        /// The column is sized to the larger of Length and the length of y. Callers extend the rows
        /// first, and any shortfall is padded with Cell.Nothing.
        /// </summary>
        ColumnData toColumnData(string x, Cell[] y)
        {
            // Example: Length 4 and a y of 2 cells give [y0, y1, Nothing, Nothing]; y is copied,
            // not kept.
            var newRowCellsLen = Math.Max(Length, y.Length);
            var cells = new Cell[newRowCellsLen];
            var list = cells.AsSpan();
            var yy = y.AsSpan();
            yy.CopyTo(list);
            for (int i = yy.Length; i < list.Length; i++)
            {
                list[i] = Cell.Nothing;
            }
            return new ColumnData()
            {
                Name = x,
                Cells = cells,
                MetaColumn = new MetaColumn(x)
            };
        }
        /// <summary>
        /// Only the name is used and the cells are ignored; GetUniqueName records the name it
        /// returns.
        /// </summary>
        string toUniqueName((string text, Cell[] cells) column)
        {
            return columnNameGenerator.GetUniqueName(column.text);
        }

        /// <summary>
        /// A value type: copying it copies the name and metadata fields but shares the Cells array.
        /// </summary>
        public struct ColumnData
        {
            public string Name;
            public MetaColumn MetaColumn;
            public Cell[] Cells;
        }
    }
}
