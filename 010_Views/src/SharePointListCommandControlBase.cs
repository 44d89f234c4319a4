/*
 * Base control for editing a SharePoint list command, holding that command and exposing its action
 * and the action's first input with null-propagation. Subclasses supply content building,
 * data-source binding and refresh, and may react to driver, text and reset hooks. Watching and
 * property initialisation both act on Content as it is at call time.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.SharePoint;

abstract class SharePointListCommandControlBase : UserControl
{
	private SharePointListCommandBase _CommandBase;
	private AppControlWatcher _Watcher;

	public abstract void BuildContent();

	public abstract void ApplyDataSource(NamedItemCollection items);

	public abstract void RefreshContent();

	public SharePointListCommandControlBase(SharePointListCommandBase commandBase)
	{
		SetCommandBase(commandBase);
	}

	/// <summary>
	/// The command this ui element is used for.
	/// </summary>
	public SharePointListCommandBase GetCommand()
	{
		return _CommandBase;
	}

	private void SetCommandBase(SharePointListCommandBase commandBase)
	{
		_CommandBase = commandBase;
	}

	public SharePointListCommandAction Action
	{
		get
		{
			var cmd = GetCommand();
			return cmd?.Action;
		}
	}

	public MetaDataset GetFirstInput()
	{
		// Null when there is no command or the command has no action.
		return GetCommand()?.Action?.FirstInput;
	}

	public virtual void OnDriverSet(SharePointListDriver sharePointListDriver)
	{
	}

	public virtual void OnTextSet(TypifiedText state)
	{
	}

	public virtual void OnReset()
	{
	}

	public void StartWatching(Action<EventArgs> loadedCallback)
	{
		// Content is captured when this runs, so call it after the content is built.
		_Watcher = new AppControlWatcher(new object[] { Content }, loadedCallback, Array.Empty<string>());
		_Watcher.Attach();
	}

	public void StopWatching()
	{
		// Does nothing when StartWatching never ran.
		_Watcher?.Detach();
	}

	private ActionContainer m_ActionContainer;
	public ActionContainer GetActionContainer()
	{
		return m_ActionContainer;
	}

	public void SetActionContainer(ActionContainer actionContainer)
	{
		m_ActionContainer = actionContainer;
		// Passing null clears the container and skips initialisation.
		m_ActionContainer?.AutoInitializeProperties(Content);
	}
}
