/// <summary>
/// Contract for a view that is switched on by Activate and off by Deactivate.
/// </summary>
internal interface IWorkspaceView {
	void Activate();

	void Deactivate();
}
