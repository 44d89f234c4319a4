/*
 * Abstract WPF user control that keeps the command, project and action container handed to
 * Initialize and exposes them through getter methods. Initialize stores all three before passing
 * the control's Content to the container's AutoInitializeProperties. StartWatching attaches an
 * AppControlWatcher over Content that calls the given handler, and StopWatching detaches it.
 */
using System;
using System.Windows.Controls;

internal abstract class AmazonCommandControlBase
:
UserControl
,
IDisposable
{
	#region Abstract Methods
	public abstract void ShowProperties();
	public abstract void GetPropertyChanges(NamedItemCollection parametersVm);
	public abstract void Apply();
	#endregion

	#region Attributes
	private Morph.CSContracts.Commands.AmazonCommandBase action;
	private Morph.CSContracts.Project project;
	private Morph.Actions.ActionContainer container;

	private AppControlWatcher propertyObserver;
	#endregion

	#region Properties
	public Morph.CSContracts.Commands.AmazonCommandBase GetCommand() => action;
	public Morph.CSContracts.Project GetProject() => project;
	public Morph.Actions.ActionContainer GetActionContainer() => container;
	/// <summary>
	/// Yields null when the command or its Action is null.
	/// </summary>
	public Morph.CSContracts.MetaDataset GetDatasetInput() => GetCommand()?.Action?.FirstInput;
	#endregion

	#region Constructors
	protected AmazonCommandControlBase()
	{
	}
	#endregion

	#region Public Methods
	public virtual void Initialize(Morph.CSContracts.Commands.AmazonCommandBase action, Morph.CSContracts.Project project, Morph.Actions.ActionContainer container)
	{
		this.action = action;
		this.project = project;
		this.container = container;
		// Skipped when no container was passed.
		GetActionContainer()?.AutoInitializeProperties(Content);
	}

	public virtual void Dispose()
	{
	}
	
	public void StartWatching(Action<EventArgs> handler)
	{
		propertyObserver = new AppControlWatcher(new object[] { Content }, handler, Array.Empty<string>());
		propertyObserver.Attach();
	}

	public void StopWatching()
	{
		// Does nothing if StartWatching was never called.
		propertyObserver?.Detach();
	}
	#endregion
}
