/*
 * Base for undoable work-area actions. The work area is one static field shared by every action,
 * so SetWorkArea must run before a subclass's Undo or Restore calls GetWorkArea.
 */
using Morph.Workflow;
using Morph.Workflow.ModuleBar;
using Morph.Workflow.WorkArea;

/// <summary>
/// Base class for undoable actions in the work area.
/// </summary>
internal abstract class WorkAreaAction
{
    private static WorkAreaControl workArea;

    public abstract void Undo();

    public abstract void Restore();

    public abstract string Description { get; }

    protected WorkAreaAction()
    {
    }

    public static WorkAreaControl GetWorkArea()
    {
        return workArea;
    }

    public static void SetWorkArea(WorkAreaControl value)
    {
        workArea = value;
    }

    public static WorkflowAppControl GetAppControl()
    {
        // Returns null, rather than throwing, when no work area has been set.
        return GetWorkArea()?.AppControl;
    }

    public static ModuleBarControl GetModuleBar()
    {
        return GetWorkArea()?.ModuleBar;
    }

    public virtual bool IsGrouped()
    {
        return false;
    }
}
