/*
 * Base for a user control that edits an HttpResponseBase; subclasses implement loading, change
 * collection and saving. This class derives the owning ConstructHttpResponseAction and its first
 * input from the response, null-safe at each step, and can watch the controls of a Panel content
 * for changes.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.HttpResponse;
using System;
using System.Windows.Controls;

internal abstract class HttpResponseEditorBase : UserControl
{
	private HttpResponseBase response;

	private ActionContainer actionContainer;

	private AppControlWatcher controlWatcher;

	protected HttpResponseEditorBase(HttpResponseBase response)
	{
		SetResponse(response);
	}

	public abstract void LoadState();

	public abstract void CollectChanges(NamedItemCollection changes);

	public abstract void SaveState();

	public HttpResponseBase GetResponse()
	{
		return response;
	}

	private void SetResponse(HttpResponseBase response)
	{
		this.response = response;
	}

	public ConstructHttpResponseAction Action => GetResponse()?.Action;

	public MetaDataset GetFirstInput()
	{
		return Action?.FirstInput;
	}

	public virtual ActionContainer GetActionContainer()
	{
		return actionContainer;
	}

	public virtual void SetActionContainer(ActionContainer actionContainer)
	{
		this.actionContainer = actionContainer;
	}

	public virtual void WatchControls(System.Action<EventArgs> onChanged)
	{
		// Only direct children of a Panel content are watched; with any other content no watcher
		// is made, and HideLoading then does nothing.
		if (Content is Panel panel)
		{
			controlWatcher = new AppControlWatcher(panel.Children, onChanged);
			controlWatcher.Attach();
		}
	}

	public virtual void HideLoading()
	{
		controlWatcher?.Detach();
	}
}
