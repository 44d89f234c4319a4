/// <summary>
/// Keeps one application-wide undo and redo history of work area actions in two stacks, moving an
/// action between the stacks and replaying it on the work area given to SetWorkArea. SetWorkArea
/// must be called before Push, Undo or Redo, because each of them marks the project changed through
/// the work area. Pushing a new action clears the redo stack, so redo only continues a run of
/// undos.
/// </summary>
internal static class UndoRedoManager
{
	private static Morph.Workflow.WorkArea.WorkAreaControl _workAreaControl;

	private static System.Collections.Generic.Stack<WorkAreaAction> _undoStack = new System.Collections.Generic.Stack<WorkAreaAction>();

	private static System.Collections.Generic.Stack<WorkAreaAction> _redoStack = new System.Collections.Generic.Stack<WorkAreaAction>();

	public static System.Collections.Generic.Stack<WorkAreaAction> GetUndoStack()
	{
		return _undoStack;
	}

	private static void SetUndoStack(System.Collections.Generic.Stack<WorkAreaAction> stack)
	{
		_undoStack = stack;
	}

	public static System.Collections.Generic.Stack<WorkAreaAction> GetRedoStack()
	{
		return _redoStack;
	}

	private static void SetRedoStack(System.Collections.Generic.Stack<WorkAreaAction> stack)
	{
		_redoStack = stack;
	}

	public static Morph.Workflow.WorkArea.WorkAreaControl GetWorkArea()
	{
		return _workAreaControl;
	}

	public static void SetWorkArea(Morph.Workflow.WorkArea.WorkAreaControl workAreaControl)
	{
		_workAreaControl = workAreaControl;
	}

	public static void Push(WorkAreaAction action)
	{
		GetUndoStack().Push(action);
		GetRedoStack().Clear();
		GetWorkArea().Project.IsChanged = true;
	}

	public static void Undo()
	{
		if (!CanUndo())
		{
			return;
		}
		// The action moves to the redo stack before its Undo runs, so if that throws it stays on
		// the redo stack.
		var blockOperation = GetUndoStack().Pop();
		GetRedoStack().Push(blockOperation);
		blockOperation.Undo();
		GetWorkArea().Project.IsChanged = true;
		// A grouped action refreshes the whole diagram, and any other action switches the app out
		// of diagram mode. The status is then recalculated, and when AutoRun is on the module runs
		// again.
		if (blockOperation.IsGrouped())
		{
			GetWorkArea().RefreshDiagram();
		}
		else
		{
			GetWorkArea().AppControl.SwitchFromDiagramMode();
		}
		GetWorkArea().AppControl.ShowStatus(calculateErrorAndUncalculatedActionCounts: true);
		if (GetWorkArea().Module.AutoRun)
		{
			RunController.RunOnMainWindowThread();
		}
	}

	public static void Redo()
	{
		if (!CanRedo())
		{
			return;
		}
		// Mirrors Undo: the action is back on the undo stack before Restore runs, so it stays
		// there if Restore throws.
		var blockOperation = GetRedoStack().Pop();
		GetUndoStack().Push(blockOperation);
		blockOperation.Restore();
		GetWorkArea().Project.IsChanged = true;
		if (blockOperation.IsGrouped())
		{
			GetWorkArea().RefreshDiagram();
		}
		else
		{
			GetWorkArea().AppControl.SwitchFromDiagramMode();
		}
		GetWorkArea().AppControl.ShowStatus(calculateErrorAndUncalculatedActionCounts: true);
		if (GetWorkArea().Module.AutoRun)
		{
			RunController.RunOnMainWindowThread();
		}
	}

	public static bool CanUndo()
	{
		return GetUndoStack().Count > 0;
	}

	public static bool CanRedo()
	{
		return GetRedoStack().Count > 0;
	}

	/// <summary>
	/// The project's changed flag is left as it is.
	/// </summary>
	public static void ClearHistory()
	{
		GetUndoStack().Clear();
		GetRedoStack().Clear();
	}

	public static WorkAreaAction PeekUndo()
	{
		if (!CanUndo())
		{
			return null;
		}
		return GetUndoStack().Peek();
	}

	public static WorkAreaAction PeekRedo()
	{
		if (!CanRedo())
		{
			return null;
		}
		return GetRedoStack().Peek();
	}

	/// <summary>
	/// Returns an empty string, not null, when there is nothing to undo; RedoDescription does the
	/// same for redo.
	/// </summary>
	public static string UndoDescription()
	{
		if (PeekUndo() == null)
		{
			return string.Empty;
		}
		return PeekUndo().Description;
	}

	public static string RedoDescription()
	{
		if (PeekRedo() == null)
		{
			return string.Empty;
		}
		return PeekRedo().Description;
	}
}
