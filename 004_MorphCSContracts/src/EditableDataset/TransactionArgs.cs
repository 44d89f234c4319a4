/*
 * Builds the argument structs and undoable transactions that insert, remove, move and rename
 * columns and rows in an EditableDatasetModel. Each transaction receives forward args and, in the
 * shared base constructor, derives its undo args through the struct's ToInverse. An insert pairs
 * with a remove, a move with the opposite move, and a rename with the swapped rename. Do applies
 * the forward edit and sets the committed flag, and Undo applies the inverse and clears it, so
 * CanUndo is true only between a Do and the next Undo. Move transactions rebuild their undo args
 * after Do from the offset the model reports it actually applied.
 */
using Morph.FSContracts;
using System;

namespace Morph.CSContracts.EditableDataset {

    public struct InsertCellsArgs {
        public int Col;
        public int Row;
        public Cell[][] Columns;

        /// <summary>
        /// Reads the length of column 0, so it relies on Columns holding at least one non-null
        /// column.
        /// </summary>
        public int RowCount => Columns[0].Length;

        /// <summary>
        /// Compares every column from index 1 onward against column 0's length and rejects any null
        /// one. A null Columns gives false, and an empty array gives true with length 0.
        /// </summary>
        public bool AreColumnsValidAndOfEqualLenght { get {
                if (Columns == null) { return false; }
                int len = Columns.Length != 0 ? Columns[0].Length : 0;
                for (int i = 1; i < Columns.Length; i++) {
                    if (Columns[i] == null || len != Columns[i].Length) { return false; }
                }
                return true;
            } }
    }

    public struct InsertColumnsArgs : IInversableEditArgs<RemoveColumnsArgs> {
        public int Position;
        public int Count;
        /// <summary>
        /// Removing the same Position and Count takes out exactly the columns this insert added.
        /// </summary>
        public RemoveColumnsArgs ToInverse { get { return new RemoveColumnsArgs {Position = this.Position, Count = this.Count }; } }
    }

    public class InsertColumnsTransaction : SimpleReversableTransaction<InsertColumnsArgs, RemoveColumnsArgs> {
        public InsertColumnsTransaction(InsertColumnsArgs args) : base(args) { }
        public override bool IsFastOperation => true;

        public override void Do(EditableDatasetModel editableDset) {
            _commited = true;
            editableDset.InsertColumns(_doArgs);
        }

        public override void Undo(EditableDatasetModel editableDset) {
            _commited = false;
            editableDset.RemoveColumns(_undoArgs);
        }
    }

    public struct InsertColumnsWithCellsArgs {
        public int Position;

        /// <summary>
        /// Each entry pairs a string with one column's cells, and Count is the number of entries,
        /// or 0 when the array is null.
        /// </summary>
        public (string, Cell[])[] Columns;

        public int Count { get { if (Columns == null) { return 0; } return Columns.Length; } }
    }

    public struct InsertRowsArgs : IInversableEditArgs<RemoveRowsArgs> {
        public int Position;
        public int Count;
        public RemoveRowsArgs ToInverse { get { return new RemoveRowsArgs { Position = this.Position, Count = this.Count }; } }
    }

    public class InsertRowsTransaction : SimpleReversableTransaction<InsertRowsArgs, RemoveRowsArgs> {

        public InsertRowsTransaction(InsertRowsArgs args) : base(args) { }
        public override bool IsFastOperation => false;

        public override void Do(EditableDatasetModel editableDset) {
            _commited = true;
            editableDset.InsertRows(_doArgs);
        }

        public override void Undo(EditableDatasetModel editableDset) {
            _commited = false;
            editableDset.RemoveRows(_undoArgs);
        }
    }

    public struct MoveColumnRangeArgs : IInversableEditArgs<MoveColumnRangeArgs> {
        public int Position;
        public int Count;
        public int Offset;
        /// <summary>
        /// Example: moving 3 columns at Position 2 by Offset 4 puts them at 6, so the inverse moves
        /// 3 columns at 6 by -4.
        /// </summary>
        public MoveColumnRangeArgs ToInverse {
            get { return new MoveColumnRangeArgs {
                    Position = this.Position + this.Offset,
                    Count = this.Count,
                    Offset = -this.Offset
                }; }
    }
}

public class MoveColumnsTransaction : SimpleReversableTransaction<MoveColumnRangeArgs, MoveColumnRangeArgs> {

    public MoveColumnsTransaction(MoveColumnRangeArgs args) : base(args) { }
    public override bool IsFastOperation => true;

    public override void Do(EditableDatasetModel editableDset) {
        _commited = true;
        // MoveColumns returns the offset it really applied. When that differs from the requested
        // one, the undo args are rebuilt from it. Example: for Position 5 and Offset 10 with an
        // applied offset of 3, undo becomes Position 8, Offset -3.
        var offsetProduciedByMove = editableDset.MoveColumns(_doArgs);
        if (_doArgs.Offset - offsetProduciedByMove != 0) {// offset is limited by current container size
            _undoArgs = new MoveColumnRangeArgs {
                Position = _doArgs.Position + offsetProduciedByMove,
                Count = _doArgs.Count,
                Offset = -offsetProduciedByMove
            };
        }
    }

    public override void Undo(EditableDatasetModel editableDset) {
        _commited = false;
        editableDset.MoveColumns(_undoArgs);
    }
}

public struct MoveRowRangeArgs : IInversableEditArgs<MoveRowRangeArgs> {
    public int Position;
    public int Count;
    public int Offset;
    public MoveRowRangeArgs ToInverse { get { return new MoveRowRangeArgs {
                Position = this.Position + this.Offset,
                Count = this.Count,
                Offset = -this.Offset
            }; } }
}

public class MoveRowsTransaction : SimpleReversableTransaction<MoveRowRangeArgs, MoveRowRangeArgs> {

    public MoveRowsTransaction(MoveRowRangeArgs args) : base(args) { }

    public override bool IsFastOperation => true;

    public override void Do(EditableDatasetModel editableDset) {
        _commited = true;
        // Same correction as for columns: undo starts where the rows actually landed and moves
        // back by the applied offset only.
        var offsetProducedByMove = editableDset.MoveRows(_doArgs);
        if (_doArgs.Offset - offsetProducedByMove != 0) {// offset is limited by current container size
            _undoArgs = new MoveRowRangeArgs {
                Position = _doArgs.Position + offsetProducedByMove,
                Count = _doArgs.Count,
                Offset = -offsetProducedByMove
            };
        }
    }

    public override void Undo(EditableDatasetModel editableDset) {
        _commited = false;
        editableDset.MoveRows(_undoArgs);
    }
}

public struct RemoveColumnsArgs : IInversableEditArgs<InsertColumnsArgs> {
    public int Position;
    public int Count;
    public OnEditOutOfBoundsBehaviour Behavior;
    /// <summary>
    /// The inverse carries only Position and Count. Behavior is not part of the insert args it
    /// produces.
    /// </summary>
    public InsertColumnsArgs ToInverse { get { return new InsertColumnsArgs() { Position = this.Position, Count = this.Count }; } }
}


public struct RemoveRowsArgs : IInversableEditArgs<InsertRowsArgs> {
    public int Position;
    public int Count;
    /// <summary>
    /// Reinserting at the same Position and Count restores the row slots that were removed.
    /// </summary>
    public InsertRowsArgs ToInverse { get { return new InsertRowsArgs() { Position = this.Position, Count = this.Count }; } }

}

public struct RenameColumnArgs : IInversableEditArgs<RenameColumnArgs> {
    public string OldName;
    public string NewName;
    /// <summary>
    /// Swapping OldName and NewName makes the inverse rename the column back.
    /// </summary>
    public RenameColumnArgs ToInverse { get { return new RenameColumnArgs() { OldName = this.NewName, NewName = this.OldName }; } }
}

public class RenameColumnTransaction : SimpleReversableTransaction<RenameColumnArgs, RenameColumnArgs> {

    public RenameColumnTransaction(RenameColumnArgs args) : base(args) { }
    public override bool IsFastOperation => true;

    public override void Do(EditableDatasetModel editableDset) {
        _commited = true;
        editableDset.RenameColumn(_doArgs);
    }

    public override void Undo(EditableDatasetModel editableDset) {
        _commited = false;
        editableDset.RenameColumn(_undoArgs);
    }
}



//A SimpleTransaction based on an args type
public abstract class SimpleReversableTransaction<T, R> : IReversableDatasetTransaction where T : struct, IInversableEditArgs<R> where R : struct, IInversableEditArgs<T> {
    /// <summary>
    /// Forward args as given to the constructor. T and R must each invert to the other, so either
    /// one can produce its counterpart.
    /// </summary>
    protected T _doArgs;
    /// <summary>
    /// Set once in the constructor, but a subclass may overwrite it in Do when the applied edit
    /// differs from the request.
    /// </summary>
    protected R _undoArgs;
    /// <summary>
    /// Set by Do and cleared by Undo in every subclass shown, which makes CanUndo follow the last
    /// call.
    /// </summary>
    protected bool _commited;

    public abstract bool IsFastOperation { get; }

    public abstract void Do(EditableDatasetModel editableDset);

    public abstract void Undo(EditableDatasetModel editableDset);

    /// <summary>
    /// The undo args are computed here, before any edit runs, from the requested args alone.
    /// </summary>
    public SimpleReversableTransaction(T args) {
        _doArgs = args;
        _undoArgs = args.ToInverse;
    }

    /// <summary>
    /// False for a new transaction and after Undo, so a caller can undo only a transaction whose Do
    /// has run.
    /// </summary>
    public bool CanUndo => _commited;
}

/// <summary>
/// Carries only a message, which it passes to Exception.
/// </summary>
public class TransactionIsInProgressException : Exception {
    public TransactionIsInProgressException(string message) : base(message) { }
}
}
