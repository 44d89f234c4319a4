using System.Collections.Generic;

using Morph.CSContracts.Conditions;
using Views;

/// <summary>
/// Undo and redo for the condition editor. Each stack holds full clones of the condition tree.
/// </summary>
sealed class ConditionHistory
{
    Stack<ConditionTree> undoStack;
    Stack<ConditionTree> redoStack;
    ConditionTreeEditor editor;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConditionHistory"/> class.
    /// </summary>
    /// <param name="editor">The condition editor.</param>
    public ConditionHistory(ConditionTreeEditor editor)
    {
        SetEditor(editor);
        SetUndoStack(new Stack<ConditionTree>());
        SetRedoStack(new Stack<ConditionTree>());
    }

    /// <summary>
    /// Gets the undo stack.
    /// </summary>
    public Stack<ConditionTree> GetUndoStack()
    {
        return undoStack;
    }

    private void SetUndoStack(Stack<ConditionTree> value)
    {
        undoStack = value;
    }

    /// <summary>
    /// Gets the redo stack.
    /// </summary>
    public Stack<ConditionTree> GetRedoStack()
    {
        return redoStack;
    }

    private void SetRedoStack(Stack<ConditionTree> value)
    {
        redoStack = value;
    }

    /// <summary>
    /// Gets the condition editor.
    /// </summary>
    public ConditionTreeEditor GetEditor()
    {
        return editor;
    }

    private void SetEditor(ConditionTreeEditor value)
    {
        editor = value;
    }

    /// <summary>
    /// Records the change.
    /// </summary>
    public void Record()
    {
        // Call this before changing the tree, so the pre-change state is saved. Clearing redo
        // follows the usual rule that a new edit discards the redo branch.
        GetUndoStack().Push(GetEditor().GetConditionTree().Clone());
        GetRedoStack().Clear();
    }

    /// <summary>
    /// Undoes this instance.
    /// </summary>
    public void Undo()
    {
        // Undoing with an empty history does nothing.
        if (!CanUndo()) return;

        ConditionTree ct = GetUndoStack().Pop();
        // The current tree is saved to redo before it is replaced, so Redo can bring it back.
        GetRedoStack().Push(GetEditor().GetConditionTree().Clone());

        // A clone is applied, so later edits never change the snapshot in the popped state.
        GetEditor().SetConditionTree(ct.Clone());

        // Selection is taken from the restored tree, because items from the replaced tree no
        // longer belong to the editor.
        GetEditor().SetSelectedItem(GetEditor().GetConditionTree().FindSelectedItem());
    }

    /// <summary>
    /// Redoes this instance.
    /// </summary>
    public void Redo()
    {
        if (!CanRedo()) return;

        ConditionTree ct = GetRedoStack().Pop();
        // Mirrors Undo: the current state goes back onto undo, and redo is not cleared here.
        GetUndoStack().Push(GetEditor().GetConditionTree().Clone());
        GetEditor().SetConditionTree(ct.Clone());

        GetEditor().SetSelectedItem(GetEditor().GetConditionTree().FindSelectedItem());

    }

    /// <summary>
    /// Determines whether this instance can undo.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance can undo; otherwise, <c>false</c>.
    /// </returns>
    public bool CanUndo()
    {
        return (GetUndoStack().Count > 0);
    }

    /// <summary>
    /// Determines whether this instance can redo.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance can redo; otherwise, <c>false</c>.
    /// </returns>
    public bool CanRedo()
    {
        return (GetRedoStack().Count > 0);
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        // Drops all history in both directions. The editor's current tree is left unchanged.
        GetUndoStack().Clear();
        GetRedoStack().Clear();
    }
}
