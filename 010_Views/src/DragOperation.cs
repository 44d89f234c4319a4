
/// <summary>
/// Holds a view and two points fixed at construction; GoToStart and GoToEnd each run the subclass
/// hook first, OnStart or OnEnd, and only then scroll the view to the start or end point.
/// </summary>
internal abstract class DragOperation
{
	private TextEditorView view;

	private System.Windows.Point startPoint;

	private System.Windows.Point endPoint;

	protected TextEditorView GetView()
	{
		return view;
	}

	private void SetView(TextEditorView value)
	{
		view = value;
	}

	public DragOperation(TextEditorView editorView, System.Windows.Point start, System.Windows.Point end)
	{
		SetView(editorView);
		startPoint = start;
		endPoint = end;
	}

	public void GoToStart()
	{
		OnStart();
		GetView().ScrollTo(startPoint.X, startPoint.Y);
	}

	public void GoToEnd()
	{
		OnEnd();
		GetView().ScrollTo(endPoint.X, endPoint.Y);
	}

	public abstract void OnStart();

	public abstract void OnEnd();
}
