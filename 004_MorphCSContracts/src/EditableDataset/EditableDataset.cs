/*
 * Wraps an EditableDatasetModel and its undo/redo stack behind one interlocked flag, so at most
 * one operation touches the model at a time. Reads and quick edits take the flag through a
 * WithLock scope on the caller's thread. Longer edits and slow undo or redo take the flag on the
 * caller's thread, then run the transaction on a thread-pool task that releases it in a finally
 * block. A call that arrives while the flag is held gets a TransactionIsInProgressException
 * instead of waiting, so callers should check IsProcessingEdit or await the previous task first.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset;

// The editable dataset model cannot be modified concurrently by several threads simultaneously.
// Such locking however means that no updates should ever
// go on in the editable dataset outside of this methods
public class EditableDataset : IEditableDataset
{
    // putting this into a struct guarantees a cache line per member.
    [StructLayout(LayoutKind.Auto, Size = 64)]
    struct DatasetLocks
    {
        /// <summary>
        /// 1 while an operation owns the model and 0 otherwise; only the Interlocked calls in this
        /// class change it.
        /// </summary>
        public long operationBeingPerformed;
    }

    /// <summary>
    /// Kept as a struct field, so Interlocked can take a ref to its member directly.
    /// </summary>
    DatasetLocks locks;

    // the editable Dataset model can be accessed by multiple isntances but operations are locked
    EditableDatasetModel editableDset;
    /// <summary>
    /// Its Do, Undo and Redo run only with the flag held, while the count and Can properties below
    /// read it without the flag.
    /// </summary>
    DatasetOperationStack undoDock;

    /// <summary>
    /// Builds the model from the field array and starts with empty undo and redo history.
    /// </summary>
    public EditableDataset(Morph.FSContracts.Field[] fields)
    {
        editableDset = new(fields);
        this.undoDock = new();
    }

    /// <summary>
    /// These read the stack state without taking the flag, so they still answer while an edit task
    /// is running.
    /// </summary>
    public int UndoCount => this.undoDock.UndoCount;
    public int RedoCount => this.undoDock.RedoCount;
    public bool CanUndo => this.undoDock.CanUndo;
    public bool CanRedo => this.undoDock.CanRedo;

    /// <summary>
    /// True while any operation, read or edit, holds the flag; checking it first avoids a call that
    /// would throw.
    /// </summary>
    public bool IsProcessingEdit => Interlocked.Read(in this.locks.operationBeingPerformed) > 0;

    public static Task<EditableDataset> Create(Morph.FSContracts.Field[] fields)
    {
        // The Editable dataset on its own does not involve any long running operations
        // it is however a part of the Application Model and should not be created on the main thread.

        return Task.Run(
            () =>
            {
                return new EditableDataset(fields);
            }
        );
    }

    /// <summary>
    /// Chooses by the transaction on top of the redo stack. A fast one runs synchronously and comes
    /// back as a completed task; otherwise the redo runs on the thread pool. An empty redo stack
    /// takes the slow path and yields a task whose result is false.
    /// </summary>
    public Task<bool> Redo(CancellationToken token)
    {
        // A fast transaction runs on the caller's thread and holds the pending flag while it runs.
        if (undoDock.CanRedoSynchronouslyFast)
        {
            // Disposed when the method returns, after the redo has finished, so the flag is
            // released even if Redo throws.
            using var wi = new WithLock(this);
            return Task.FromResult(undoDock.Redo(editableDset));
        }
        else
        {
            // The flag is taken on the caller's thread before the task exists, so a second call
            // fails at once instead of racing the queued task.
            EnsureNoOperationIsPending();
            
            // TaskScheduler.Default puts the work on the thread pool whatever scheduler the caller
            // is running under, and DenyChildAttach keeps tasks started inside from attaching to
            // this one.
            return Task.Factory.StartNew<bool>
            (
                () =>
                {
                    bool isSuccessfull = false;

                    try
                    {
                        isSuccessfull = undoDock.Redo(editableDset);
                    }
                    finally
                    {
                        // The flag belongs to this task until it ends, so only the task releases
                        // it, whether the redo succeeds or throws.
                        FreeOperationPendingFlag();
                    }

                    return isSuccessfull;
                },
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default
            );
        }
    }

    /// <summary>
    /// Mirrors Redo, choosing by the top of the undo stack; the result is false when there is
    /// nothing to undo.
    /// </summary>
    public Task<bool> Undo(CancellationToken token)
    {
        if (undoDock.CanUndoSynchronouslyFast)
        {
            using var wi = new WithLock(this);
            return Task.FromResult(undoDock.Undo(editableDset));
        }
        else
        {
            EnsureNoOperationIsPending();
            
            return Task.Factory.StartNew<bool>
            (
                () =>
                {
                    bool isSuccessfull = false;

                    try
                    {
                        isSuccessfull = undoDock.Undo(editableDset);
                    }
                    finally
                    {
                        FreeOperationPendingFlag();
                    }

                    return isSuccessfull;
                },
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default
            );
        }
    }

    /// <summary>
    /// Even reads take the flag, so reading Width, Length or a cell while an edit task runs throws
    /// instead of blocking.
    /// </summary>
    public int Width
    {
        get
        {
            using var _wi = new WithLock(this);
            return this.editableDset.Width;
        }
    }

    public int Length
    {
        get
        {
            using var _wi = new WithLock(this);
            return this.editableDset.Length;
        }
    }

    public Morph.FSContracts.Cell GetCell(int col, int row)
    {
        using var _wi = new WithLock(this);
        return editableDset.GetCell(col, row);
    }

    public string[] GetColumnNames()
    {
        using var _wi = new WithLock(this);
        return editableDset.GetColumnNames();
    }

    public Morph.FSContracts.MetaColumn[] GetColumnMetadata()
    {
        using var _wi = new WithLock(this);
        return editableDset.GetColumnMetadata();
    }

    /// <summary>
    /// Atomically moves the flag from 0 to 1. CompareExchange returns the old value, so 1 means
    /// another operation holds it and the call throws without changing anything. Since the flag
    /// only ever holds 0 or 1 here, the method returns true whenever it returns.
    /// </summary>
    bool EnsureNoOperationIsPending()
    {
        var isNoOpPending = Interlocked.CompareExchange(ref this.locks.operationBeingPerformed, 1, 0);
        
        if (isNoOpPending > 0)
            throw new TransactionIsInProgressException(EncodedStrings.Decode(14889166));

        return isNoOpPending == 0;
    }

    /// <summary>
    /// Sets the flag back to 0 first and then throws if it was not 1. A release without a matching
    /// acquire, or a second release, is therefore reported even though the flag is already cleared.
    /// </summary>
    void FreeOperationPendingFlag()
    {
        if (Interlocked.Exchange(ref this.locks.operationBeingPerformed, 0) != 1)
        {
            throw new TransactionIsInProgressException(EncodedStrings.Decode(14889221));
        }
    }

    public Morph.FSContracts.Cell[] GetUniqueCellsInColumn(int columnIndex)
    {
        using var wi = new WithLock(this);
        return editableDset.GetUniqueCells(columnIndex);
    }

    /// <summary>
    /// The flag is taken here and released by the task. The transaction is both built and applied
    /// on the thread pool, and any exception it throws surfaces through the returned task.
    /// </summary>
    public Task InsertRows(InsertRowsArgs args, CancellationToken token)
    {
        EnsureNoOperationIsPending();
        
        return Task.Factory.StartNew
        (
            () =>
            {
                try
                {
                    var transaction = new InsertRowsTransaction(args);
                    this.undoDock.Do(transaction, this.editableDset);
                }
                finally
                {
                    FreeOperationPendingFlag();
                }
            }, 
            CancellationToken.None,
            TaskCreationOptions.DenyChildAttach,
            TaskScheduler.Default
        );
    }

    /// <summary>
    /// Same background pattern as InsertRows, for removing rows.
    /// </summary>
    public Task RemoveRows(RemoveRowsArgs args, CancellationToken token)
    {
        EnsureNoOperationIsPending();
        
        return Task.Factory.StartNew
        (
            () =>
            {
                try
                {
                    var transaction = new RemoveRowsTransaction(args);
                    this.undoDock.Do(transaction, this.editableDset);
                }
                finally
                {
                    FreeOperationPendingFlag();
                }
            }, 
            CancellationToken.None,
            TaskCreationOptions.DenyChildAttach,
            TaskScheduler.Default
        );
    }

    public Task RemoveSelectedRows(RemoveSelectedRowsArgs args, CancellationToken token)
    {
        EnsureNoOperationIsPending();
        
        return Task.Factory.StartNew
        (
            () =>
            {
                try
                {
                    RemoveSelectedRowsTransaction transaction = new(args);
                    this.undoDock.Do(transaction, this.editableDset);
                }
                finally
                {
                    FreeOperationPendingFlag();
                }
            }, 
            CancellationToken.None,
            TaskCreationOptions.DenyChildAttach,
            TaskScheduler.Default
        );
    }

    public Task InsertCellRange(InsertCellsArgs args, CancellationToken token)
    {
        EnsureNoOperationIsPending();
        
        return Task.Factory.StartNew
        (
            () =>
            {
                try
                {
                    InsertCellRangeTransaction transaction = new(args);
                    this.undoDock.Do(transaction, this.editableDset);
                }
                finally
                {
                    FreeOperationPendingFlag();
                }
            }, 
            CancellationToken.None,
            TaskCreationOptions.DenyChildAttach,
            TaskScheduler.Default
        );
    }

    /// <summary>
    /// Synchronous edit: the transaction runs on the caller's thread inside the WithLock scope and
    /// is pushed for undo, which empties the redo stack.
    /// </summary>
    public void ClearSelectedColumns(ClearSelectedColumnsArgs args)
    {
        using var wi = new WithLock(this);

        var tran = new ClearColumnsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    public void ClearSelectedRows(ClearSelectedRowsArgs args)
    {
        using var wi = new WithLock(this);

        ClearRowsTransaction tran = new(args);
        undoDock.Do(tran, editableDset);
    }

    public void InsertColumns(InsertColumnsArgs args)
    {
        using var wi = new WithLock(this);

        var tran = new InsertColumnsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    /// <summary>
    /// Background edit like InsertRows; only this column insert that carries cell values goes
    /// through a task, while plain InsertColumns runs synchronously.
    /// </summary>
    public Task InsertColumnsWithCells(InsertColumnsWithCellsArgs args, CancellationToken token)
    {
        EnsureNoOperationIsPending();
        
        return Task.Factory.StartNew
        (
            () =>
            {
                try
                {
                    var tran = new InsertColumnsWithCellsTransaction(args);
                    undoDock.Do(tran, editableDset);
                }
                finally
                {
                    FreeOperationPendingFlag();
                }
            }, 
            CancellationToken.None,
            TaskCreationOptions.DenyChildAttach,
            TaskScheduler.Default
        );
    }

    /// <summary>
    /// The remaining column, cell and row edits below follow the same synchronous WithLock pattern
    /// as ClearSelectedColumns.
    /// </summary>
    public void RemoveColumns(RemoveColumnsArgs args)
    {
        using var wi = new WithLock(this);
        var tran = new RemoveColumnsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    public void RemoveSelectedColumns(RemoveSelectedColumnsArgs args)
    {
        using var wi = new WithLock(this);
        var tran = new RemoveSelectedColumnsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    public void ModifyCell(ModifyCellArgs args)
    {
        using var wi = new WithLock(this);
        var tran = new ModifyCellTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    public void MoveColumns(MoveColumnRangeArgs args)
    {
        using var wi = new WithLock(this);
        var tran = new MoveColumnsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    public void MoveRows(MoveRowRangeArgs args)
    {
        using var wi = new WithLock(this);
        var tran = new MoveRowsTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    /// <summary>
    /// When OldName equals NewName the method returns before the flag is taken, so nothing is
    /// recorded and the redo history stays as it was.
    /// </summary>
    public void RenameColumn(RenameColumnArgs args)
    {
        if (args.OldName == args.NewName)
            return;

        using var wi = new WithLock(this);
        var tran = new RenameColumnTransaction(args);
        undoDock.Do(tran, editableDset);
    }

    /// <summary>
    /// Runs the accessor on the caller's thread with the flag held. The flag is not reentrant, so
    /// an accessor that calls Width, GetCell or any other locked member of this object throws. The
    /// view is the live model, so using it after the accessor returns happens outside the flag.
    /// </summary>
    public void LockModelForReading(Action<IEditableDatasetModelView> accessor)
    {
        using var wi = new WithLock(this);
        accessor(editableDset);
    }

    /// <summary>
    /// Scope object for the flag: the constructor acquires it and throws if it is held, and Dispose
    /// releases it, so a using declaration holds it until the enclosing method returns. When the
    /// constructor throws, no instance exists and Dispose never runs, so a failed acquire never
    /// clears another holder's flag.
    /// </summary>
    internal sealed class WithLock : IDisposable
    {
        EditableDataset dset;

        internal WithLock(EditableDataset dset)
        {
            this.dset = dset;
            dset.EnsureNoOperationIsPending();
        }

        public void Dispose()
        {
            dset.FreeOperationPendingFlag();
        }
    }

    /// <summary>
    /// Holds the flag for the whole conversion and passes the token on to the model's ToFields.
    /// </summary>
    public Field[] ToFields(CancellationToken token)
    {
        using var wi = new WithLock(this);
        return this.editableDset.ToFields(token);
    }
}
