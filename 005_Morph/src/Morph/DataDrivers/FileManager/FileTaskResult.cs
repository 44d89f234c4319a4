namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Represents the outcome of a <see cref="FileTask"/>
/// </summary>
public struct FileTaskResult
{
	/// <summary>
	/// Constructs the result of a Task.
	/// </summary>
	/// <param name="message">Associated message with the result, typically derived from <see cref="FileTask.StatusMessage"/></param>
	/// <param name="state">State of the result. Typically derived from <see cref="FileTask.State"/>.</param>
	public FileTaskResult(string message, FileTaskState state)
	{
		// This overload leaves the result with no bytes count, not cancelled, no error and an
		// empty file list.
		Message = message;
		State = state;
		BytesTransferred = null;
		IsCancelled = false;
		FileNames = [];
		Error = null;
	}

	/// <summary>
	/// Constructs the result of a Task.
	/// </summary>
	/// <param name="message">Associated message with the result, typically derived from <see cref="FileTask.StatusMessage"/></param>
	/// <param name="state">State of the result. Typically derived from <see cref="FileTask.State"/>.</param>
	/// <param name="isCancelled">Whether the operation was cancelled.</param>
	/// <param name="bytesTransferred">Optionally, the number of bytes transferred over the file operation</param>
	/// <param name="fileNames">Associated file list accompanying the operation.</param>
	/// <param name="exception">Optional aggregated exception produced while running the underlying task.</param>
	/// <remarks>FileNames may be empty for FileTaskKinds that don't operate on specific files.</remarks>
	public FileTaskResult(string message, FileTaskState state, bool isCancelled, long? bytesTransferred, string[] fileNames, AggregateException exception)
	{
		Message = message;
		State = state;
		BytesTransferred = bytesTransferred;
		IsCancelled = isCancelled;
		// Null is turned into an empty array so FileNames is never null from this constructor.
		FileNames = fileNames ?? Array.Empty<string>();
		// The raw aggregate is stored unwrapped, even when the task's completion was thrown as the
		// single inner exception.
		Error = exception;
	}

	/// <summary>
	/// Message associated with the result of the task.
	/// </summary>
	public readonly string Message { get; }

	/// <summary>
	/// Same value as <see cref="FileTask.State"/> at the end of the task
	/// </summary>
	public readonly FileTaskState State { get; }

	/// <summary>
	/// Exception that occurred while running the operation.
	/// </summary>
	public Exception Error { get; set; }

	/// <summary>
	/// Nullable value which indicates the amount of bytes transferred in the task for operations that involved file transfer.
	/// </summary>
	public long? BytesTransferred { get; set; }

	/// <summary>
	/// Associated file list accompanying the operation.
	/// </summary>
	public string[] FileNames { get; set; }

	/// <summary>
	/// Whether the operation was cancelled.
	/// </summary>
	public bool IsCancelled { get; set; }
}
