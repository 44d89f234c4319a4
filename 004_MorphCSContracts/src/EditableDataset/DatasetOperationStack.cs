/*
 * Keeps the undo and redo history of dataset transactions as two stacks. Do applies a new
 * transaction and pushes it for undo. Undo reverses the top undo entry and moves it to the redo
 * stack, and Redo re-applies it and moves it back.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.EditableDataset;

public class DatasetOperationStack
{
    private Stack<IReversableDatasetTransaction> redoStack;
    private Stack<IReversableDatasetTransaction> undoStack;

    public DatasetOperationStack()
    {
        // Clear creates both stacks, so the constructor relies on it to set them up; later calls
        // drop all history.
        Clear();
    }

    public int UndoCount => this.undoStack.Count;
    public int RedoCount => this.redoStack.Count;
    public bool CanUndo => this.undoStack.Count > 0;
    public bool CanRedo => this.redoStack.Count > 0;
    /// <summary>
    /// Both look only at the next transaction on their stack, and an empty stack reports false.
    /// </summary>
    public bool CanRedoSynchronouslyFast => redoStack.Count > 0 ? redoStack.Peek().IsFastOperation : false;
    public bool CanUndoSynchronouslyFast => undoStack.Count > 0 ? undoStack.Peek().IsFastOperation : false;

    public void Clear()
    {
        undoStack = new();
        redoStack = new();
    }

    /// <summary>
    /// The transaction runs before it is pushed, so one whose Do throws is not recorded. Any new
    /// edit empties the redo stack: after doing A and B and undoing B, doing C leaves A and C to
    /// undo and nothing to redo.
    /// </summary>
    public void Do(IReversableDatasetTransaction tran, EditableDatasetModel input)
    {
        tran.Do(input);
        undoStack.Push(tran);
        redoStack.Clear();
    }

    public bool Redo(EditableDatasetModel inputDs)
    {
        if (redoStack.Count > 0)
        {
            var tran = redoStack.Pop();

            // A validation failure is rethrown as InvalidOperationException with the same message.
            try
            {
                tran.Do(inputDs);
            }
            catch (EditValidationException x)
            {
                throw new InvalidOperationException(x.Message);
            }

            undoStack.Push(tran);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false without touching the model when nothing can be undone.
    /// </summary>
    public bool Undo(EditableDatasetModel inputDs)
    {
        if (undoStack.Count > 0)
        {
            var tran = undoStack.Pop();

            try
            {
                tran.Undo(inputDs);
            }
            catch (EditValidationException x)
            {
                throw new InvalidOperationException(x.Message);
            }

            redoStack.Push(tran);
            return true;
        }

        return false;
    }
}
