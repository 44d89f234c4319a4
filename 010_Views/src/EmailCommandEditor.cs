using System;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;

/// <summary>
/// Base for editors of email commands; holds the command, its data connector and action container,
/// and can pick a mailbox folder.
/// </summary>
internal abstract class EmailCommandEditor : System.Windows.Controls.UserControl, IDisposable
{
	private EmailCommandBase? command;

	/// <summary>
	/// Gets or sets a value indicating whether the editor is showing its property values.
	/// </summary>
	protected bool isShowingProperties;

	private DataConnectorBase dataConnector = null!;
	private AppControlWatcher? contentWatcher;
	private ActionContainer actionContainer = null!;

	protected abstract void ShowPropertiesOverride();
	public abstract void GetPropertyChanges(NamedItemCollection propertyDefinitions);
	public abstract void Apply();

	protected EmailCommandEditor()
	{
	}

	/// <summary>
	/// Gets the command that is being configured in the editor.
	/// </summary>
	/// <returns>EmailCommandBase</returns>
	public EmailCommandBase? GetCommand()
	{
		return this.command;
	}

	/// <summary>
	/// Sets the command that is being configured in the editor.
	/// </summary>
	/// <param name="value">The command being configured.</param>
	public void SetCommand(EmailCommandBase value)
	{
		this.command = value;
	}

	/// <summary>
	/// Gets the action the command belongs to.
	/// </summary>
	public EmailCommandAction? Action => this.GetCommand()?.Action;

	/// <summary>
	/// Gets the first input metadata of the command's action.
	/// </summary>
	public MetaDataset? GetFirstInput()
	{
		return this.GetCommand()?.Action?.FirstInput;
	}

	/// <summary>
	/// Shows the property values while the showing flag is set.
	/// </summary>
	public void ShowPropertiesWithFlag()
	{
		this.isShowingProperties = true;

		// If the override throws, the flag stays true.
		this.ShowPropertiesOverride();

		this.isShowingProperties = false;
	}

	public virtual bool RequiresSaveConfirmation()
	{
		return false;
	}

	/// <summary>
	/// Cancels any folder lookup still running, so closing the editor also ends the blocking
	/// loader.
	/// </summary>
	public virtual void Dispose()
	{
		FolderPicker.CancelPicker();
	}

	/// <summary>
	/// Gets or sets the data connector used by the command.
	/// </summary>
	public DataConnectorBase DataConnector
	{
		get => this.dataConnector;
		set => this.dataConnector = value;
	}

	/// <summary>
	/// Starts watching the editor's content for changes.
	/// </summary>
	/// <param name="action">Action to be triggered when a change is reported.</param>
	public void WatchContent(System.Action<EventArgs> action)
	{
		// Replaces any earlier watcher without detaching it; call StopWatching first to avoid two
		// watchers.
		this.contentWatcher = new AppControlWatcher(new object[] { this.Content }, action, Array.Empty<string>());

		this.contentWatcher.Attach();
	}

	/// <summary>
	/// Stops watching the editor's content.
	/// </summary>
	public void StopWatching()
	{
		this.contentWatcher?.Detach();
	}

	public virtual ActionContainer GetActionContainer()
	{
		return this.actionContainer;
	}

	public virtual void SetActionContainer(ActionContainer value)
	{
		this.actionContainer = value;
		// Null is allowed and only clears the container; otherwise its properties are initialised
		// from this editor's content.
		this.actionContainer?.AutoInitializeProperties(this.Content);
	}

	/// <summary>
	/// Lets the user pick a folder name of the data connector.
	/// </summary>
	/// <param name="lastFolder">Recently used folder name.</param>
	/// <returns>The folder name or null if no folder was picked.</returns>
	protected async System.Threading.Tasks.Task<string?> ResolveDataConnectorValueAsync(string lastFolder)
	{
		return await FolderPicker.PickFolderNameAsync(this.DataConnector, SslManager.Instance, lastFolder, System.Windows.Window.GetWindow(this));
	}

	/// <summary>
	/// Determines whether the message id changes when the command moves the message.
	/// </summary>
	/// <returns>True when the command is Mark Delete or Move To Folder and the data connector changes the message id after a move.</returns>
	protected bool IsMessageIdChangedByMove()
	{
		if (this.GetCommand() is EmailCommandMarkDelete || this.GetCommand() is EmailCommandMoveToFolder)
		{
			return this.DataConnector is ICanModifyEmail canModifyEmail && canModifyEmail.MessageIdChangesAfterMove;
		}

		return false;
	}
}
