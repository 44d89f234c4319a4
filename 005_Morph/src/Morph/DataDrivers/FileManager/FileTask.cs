using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Progress;

namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Represents a background file manager task (any request executed by the <see cref="FileManagerEngine"/>).
/// </summary>
public class FileTask : INotifyPropertyChanged, IHasFileTaskStatus
{
	/// <summary>
	/// Gets or sets the current state of the Task.
	/// </summary>
	public FileTaskState State
	{
		// A pending user choice overrides the stored state, so the UI reports that action is
		// required even though the stored field still holds the earlier state.
		get => ChoiceManager.HasPendingChoices ? FileTaskState.UserActionRequired : fileTaskState;
		// Setting the state while a choice is pending updates only the stored value; it shows once
		// the choices are resolved.
		set => SetField(ref fileTaskState, value);
	}

	/// <summary>
	/// Gets or sets the current progress state of the Task report, including all available information about the progress of the task.
	/// </summary>
	public IFileTaskProgress Progress { get; private set; }

	/// <summary>
	/// Gets or sets the message to be displayed in UI about the progress of the task. This is the main way to communicate to end-user what is happening
	/// with the task.
	/// </summary>
	public string StatusMessage
	{
		// While a choice is pending, the localized prompt replaces the stored message; the stored
		// message is kept and shows again afterwards.
		get => ChoiceManager.HasPendingChoices ? Localizer.Localize<FileTask>(StringResolver.Lookup(-1523416178)) : statusMessage;
		set => SetField(ref statusMessage, value);
	}

	/// <summary>
	/// Gets or sets the error that occurred while running the task.
	/// </summary>
	public Exception Error
	{
		get => error;
		set => SetField(ref error, value);
	}

	/// <summary>
	/// While the task is in progress, it may be necessary to have a user response to a file that already exists. For example,
	/// the upload of a file might happen to exist already and thus encounter a conflict.
	/// </summary>
	public IFileTaskConflict Conflict
	{
		get => pendingConflict;
		set => SetField(ref pendingConflict, value);
	}

	/// <summary>
	/// Number of bytes transferred so far during the underlying file transfer operation (if any).
	/// </summary>
	public long? BytesTransferred
	{
		get => bytesTransferred;
		set => SetField(ref bytesTransferred, value);
	}

	/// <summary>
	/// File names(s) associated with the task.
	/// Populated as soon as task knows which file(s) it will operate on
	/// and keeps this value throughout the task lifetime for UI or logging.
	/// </summary>
	public string[] FileNames
	{
		get => fileNames;
		set => SetField(ref fileNames, value);
	}

	/// <summary>
	/// Created once in the constructor and never replaced, so event subscriptions on it stay valid
	/// for the whole task.
	/// </summary>
	readonly FileTaskChoiceManager choiceManager;

	/// <summary>
	/// Gets the coordinator responsible for presenting this task's current choices and
	/// feeding the user's selection back to the running task.
	/// </summary>
	public FileTaskChoiceManager ChoiceManager => choiceManager;

	/// <summary>
	/// Gets the unique identifier of the task.
	/// </summary>
	public Guid Id => id;

	/// <summary>
	/// Gets the kind of the task.
	/// </summary>
	public FileTaskKind Kind => fileTaskKind;

	/// <summary>
	/// Gets the moment the task was created.
	/// </summary>
	public DateTime CreatedAt => createdAt;

	/// <summary>
	/// Gets the cancellation source of the task.
	/// </summary>
	public CancellationTokenSource Cancellation => cancellation;

	/// <summary>
	/// Null is turned into an empty string so bound UI never receives a null message.
	/// </summary>
	void IHasFileTaskStatus.SetStatus(string status) => StatusMessage = status ?? string.Empty;

	void IHasFileTaskStatus.SetBytesTransferred(long bytesTransferred) => BytesTransferred = bytesTransferred;

	/// <summary>
	/// Null is turned into an empty array so readers can enumerate without a null check.
	/// </summary>
	void IHasFileTaskStatus.SetFileNames(string[] fileNames) => FileNames = fileNames ?? Array.Empty<string>();

	/// <summary>
	/// Gets the choice options associated with the active user action stage.
	/// </summary>
	public Task<FileTaskChoice[]> GetAvailableChoices(CancellationToken token) => ChoiceManager.GetAvailableChoices(token);

	/// <summary>
	/// Submits the choice made by the user so that the underlying FileManager operation can continue.
	/// </summary>
	/// <param name="choice">Selected Choice</param>
	/// <param name="doThisForTheRest">Whether the choice also applies to subsequent conflicts within this task.</param>
	/// <param name="token">CancellationToken of the calling context. This should not be linked to the underlying task's CancellationToken or this task itself.</param>
	/// <returns>Task for the operation of setting the user choice.</returns>
	public Task Choose(FileTaskChoice choice, bool doThisForTheRest, CancellationToken token) => ChoiceManager.Choose(choice, doThisForTheRest, token);

	/// <summary>
	/// Builds the task from a well-specified commend to the FileManagerEngine
	/// </summary>
	public FileTask(FileTaskKind fileTaskKind, CancellationToken cancellationToken)
	{
		this.fileTaskKind = fileTaskKind;
		// The separate source lets the task be cancelled on its own through Dismiss without
		// cancelling the caller's token, while a registration on the caller's token still cancels the task.
		cancellation = new CancellationTokenSource();
		callerRegistration = cancellationToken.Register(() => cancellation.Cancel());
		choiceManager = new FileTaskChoiceManager(this);
		// State and StatusMessage are computed from the pending-choice flag, so both must be
		// re-announced whenever that flag changes or bindings would go stale.
		choiceManager.HasPendingChoicesChanged += _ =>
		{
			OnPropertyChanged(nameof(State));
			OnPropertyChanged(nameof(StatusMessage));
		};
	}

	/// <summary>
	/// Associates an operation with this file task.
	/// </summary>
	/// <param name="task">Underlying running task to associate with this file task.</param>
	/// <param name="throwOnErrors">Whether a failure of the underlying task is propagated to the completion task as an exception.</param>
	public void AssociateWith(Task task, bool throwOnErrors)
	{
		if (task == null) throw new ArgumentNullException("Task is null");
		// Until this runs, awaiting the task fails with the placeholder exception set in the field
		// initializer.
		awaiter = taskCompletionSource.Task;
		// The continuation runs on every outcome (success, fault or cancellation) so the
		// completion source is always completed.
		task.ContinueWith(t =>
		{
			callerRegistration.Dispose();
			Error = t.Exception;
			if (t.IsFaulted)
			{
				// The first inner exception's message is preferred because the outer aggregate
				// message only wraps it.
				StatusMessage = t.Exception?.InnerException?.Message ?? t.Exception?.Message ?? "Error";
				State = FileTaskState.Error;
				// Without throwOnErrors, a faulted task still completes normally with a result
				// whose State is Error and whose Error holds the exception.
				if (throwOnErrors && t.Exception != null)
				{
					// A single failure is unwrapped so awaiters see the original exception type,
					// not an aggregate.
					if (t.Exception.InnerExceptions.Count == 1)
					{
						taskCompletionSource.TrySetException(t.Exception.InnerException);
					}
					else
					{
						taskCompletionSource.TrySetException(t.Exception);
					}
				}
			}
			else switch (t.IsCanceled)
			{
				// Cancellation counts as Completed, not Error; callers tell it apart through
				// IsCancelled on the result.
				case true:
					StatusMessage = "Canceled";
					State = FileTaskState.Completed;
					break;
				default:
					StatusMessage = Localizer.Localize<FileTask>("Done");
					State = FileTaskState.Completed;
					break;
			}

			// TrySetResult does nothing if an exception was already set above, so a thrown error
			// is never hidden by a result.
			taskCompletionSource.TrySetResult(new FileTaskResult(StatusMessage, State, t.IsCanceled, BytesTransferred, FileNames, t.Exception));
		});
	}

	/// <summary>
	/// When the task is in a state of requiring user action, the user may simply choose to cancel the task.
	/// There is no real technical distinction between a cancel or a dismiss, but for UI purposes, a caller may choose to hide the Task depending
	/// on different factors, including the reason for cancelation of a task.
	/// </summary>
	public void Dismiss()
	{
		// Cancelling first lets the running operation stop before the task is shown as completed.
		Cancellation.Cancel();
		State = FileTaskState.Completed;
	}

	/// <summary>
	/// Gets the value of a tag associated with this FileTask object with a specified name and type.
	/// </summary>
	/// <param name="optionalName">Name of the tag. Defaults to null, implying the type's <see cref="Type.FullName"/></param>
	/// <typeparam name="TTag">Type of the tag</typeparam>
	/// <returns>value of the specified tag, or the default value of TTag if not found.</returns>
	public TTag GetTag<TTag>(string optionalName = null) where TTag : class => TagCollection.GetTag<TTag>(optionalName);

	/// <summary>
	/// Sets a tag to associate with the FileTask and having a specific name and type.
	/// </summary>
	/// <param name="tag">Value of the tag being registered.</param>
	/// <param name="optionalName">The name to identify the tag. Tag registrations must have unique names (case-insensitive).</param>
	/// <remarks>
	/// Overwrites an existing value if there already is such a tag.
	/// Code outside of the <see cref="FileTask"/> class cannot set a tag to a null value. Use a specific <see cref="TagCollection.SetTagExplicit"/>
	/// for this purpose instead.
	/// </remarks>
	/// <typeparam name="TTag">Type of the tag</typeparam>
	public bool SetTag<TTag>(TTag tag, string optionalName = null) where TTag : class => TagCollection.SetTag(tag, optionalName);

	/// <summary>
	/// Sets a tag that may apparently be null to associate with the FileTask so that later the value can be looked up
	/// with <see cref="GetTag"/>.
	/// </summary>
	/// <param name="tag">Value of the tag being registered.</param>
	/// <param name="key">The name to identify the tag. Tag registrations must have unique names (case-insensitive).</param>
	/// <remarks>
	/// Overwrites an existing value if there already is such a tag.
	/// </remarks>
	/// <returns>If the tag name is not found, this method returns false, otherwise true.</returns>
	public bool SetTagExplicit(string key, object tag) => TagCollection.SetTagExplicit(key, tag);

	/// <summary>
	/// Creates a task that is not associated with any running operation.
	/// </summary>
	public static FileTask CreateDetached(FileTaskKind fileTaskKind, CancellationToken token) => new(fileTaskKind, token);

	/// <summary>
	/// Gets the awaiter used to await a <see cref="FileTaskResult"/>
	/// </summary>
	public TaskAwaiter<FileTaskResult> GetAwaiter()
	{
		// Lets callers await a FileTask directly and receive its FileTaskResult.
		return awaiter.GetAwaiter();
	}

	/// <summary>
	/// Gets the underlying task that represents the completion, even partial completion of the request underlying <see cref="FileTask"/>
	/// </summary>
	public Task<FileTaskResult> GetCompletionTask()
	{
		return awaiter;
	}

	/// <summary>
	/// Initializes the runtime <see cref="FileTaskChoiceWatcher"/> for a conflict the task has reported as requiring
	/// user action, and reason about which choices the user will be offered.
	/// </summary>
	/// <param name="conflict">The conflict that requires user action.</param>
	public Task<FileTaskChoiceWatcher> CreateChoiceWatcher(FileTaskConflict conflict) => ChoiceManager.CreateChoiceWatcher(conflict);

	#region Events and event handling

	/// <summary>
	/// Delegate associated with the event <see cref="ProgressChanged"/>
	/// </summary>
	public delegate void FileTaskProgressEventHandler(FileTask sender, IFileTaskProgress e);

	/// <summary>
	/// Event notification that there is an update to the progress of the given task. The <see cref="IFileTaskProgress"/> object holds
	/// specific information about the progress of the task.
	/// </summary>
	public event FileTaskProgressEventHandler ProgressChanged;

	/// <summary>
	/// Progress is stored before the event fires so handlers reading the property see the new
	/// value.
	/// </summary>
	void NotifyProgressChanged(IFileTaskProgress value)
	{
		Progress = value;
		// The handler is copied to a local so an unsubscribe on another thread between the check
		// and the call cannot cause a null invocation.
		var handler = ProgressChanged;
		handler?.Invoke(this, value);
	}

	void IHasFileTaskStatus.NotifyProgressChanged(IFileTaskProgress progress)
	{
		NotifyProgressChanged(progress);
	}

	/// <summary>
	/// Event that is raised when the value of a property changes.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Raises the <see cref="PropertyChanged"/> event with the provided property name.
	/// </summary>
	/// <param name="propertyName">The name of the property that has changed.</param>
	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Sets the value of a given field and raises the <see cref="PropertyChanged"/> event
	/// associated with given name if the value is "set" (i.e. different from before).
	/// </summary>
	/// <typeparam name="T">Type of the field</typeparam>
	/// <param name="field">The field being modified.</param>
	/// <param name="value">The new value to assign to the field.</param>
	/// <param name="propertyName">Name of the property that has changed. Raised with <see cref="CallerMemberNameAttribute"/>
	/// to automatically set to the name of the caller that invokes it.</param>
	/// <returns>True if the value changed; otherwise false.</returns>
	protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
	{
		// An equal value raises no PropertyChanged, so setting the same state twice sends a single
		// notification.
		if (EqualityComparer<T>.Default.Equals(field, value)) return false;
		field = value;
		OnPropertyChanged(propertyName);
		return true;
	}

	/// <summary>
	/// Adds a pending conflict to the task
	/// </summary>
	public void AddPendingConflict(IFileTaskConflict conflict) => Conflict = conflict;

	/// <summary>
	/// The argument is ignored; any pending conflict is cleared.
	/// </summary>
	public void ClearPendingConflict(IFileTaskConflict conflict) => Conflict = null;

	#endregion

	readonly TaskCompletionSource<FileTaskResult> taskCompletionSource = new();
	readonly TagCollection TagCollection = new();
	/// <summary>
	/// This placeholder fails on purpose, so awaiting a task that was never associated with an
	/// operation throws instead of hanging.
	/// </summary>
	Task<FileTaskResult> awaiter = Task.FromException<FileTaskResult>(new InvalidOperationException("awaiter execution failed."));
	readonly Guid id = Guid.NewGuid();
	/// <summary>
	/// Local time is used, not UTC.
	/// </summary>
	readonly DateTime createdAt = DateTime.Now;
	readonly ConcurrentStack<IFileTaskConflict> pendingConflicts = new();
	FileTaskState fileTaskState;
	Exception error;
	readonly FileTaskKind fileTaskKind;
	readonly CancellationTokenSource cancellation;
	readonly CancellationTokenRegistration callerRegistration;
	string statusMessage;
	long? bytesTransferred;
	string[] fileNames;
	IFileTaskConflict pendingConflict;
}
