/*
 * Wraps one conflict prompt as an awaitable answer. Awaiting the watcher waits on a completion
 * source, which is finished by whichever comes first: Choose, cancellation of the given token, or
 * Dispose. Later attempts to finish it are ignored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileManager.Conflicts;

public class FileTaskChoiceWatcher : IDisposable
{
	private readonly FileTaskChoiceManager _choiceSource;
	private readonly FileTaskConflict _conflict;
	private readonly TaskCompletionSource<FileTaskChoice> _tcs;
	private readonly CancellationTokenRegistration _registration;

	public FileTaskChoiceWatcher(FileTaskChoiceManager choiceSource, FileTaskConflict conflict, CancellationToken cancellationToken)
	{
		_choiceSource = choiceSource;
		_conflict = conflict;
		_tcs = new TaskCompletionSource<FileTaskChoice>();
		// The registration is disposed with this watcher, so it does not stay attached to the token.
		_registration = cancellationToken.Register(() => _tcs.TrySetCanceled());
	}

	public IEnumerable<FileTaskChoice> Choices
	{
		get => _conflict.AvailableChoices;
	}

	public TaskAwaiter<FileTaskChoice> GetAwaiter()
	{
		return _tcs.Task.GetAwaiter();
	}

	public void Choose(FileTaskChoice choice)
	{
		// A choice the conflict does not offer cancels the wait, so the awaiting code gets a
		// cancellation instead of an answer.
		if (_conflict.AvailableChoices.Contains(choice))
			_tcs.TrySetResult(choice);
		else
			_tcs.TrySetCanceled();
	}

	public void Dispose()
	{
		// Unregistering first updates the manager's pending state. The final cancel has no effect
		// if an answer was already set.
		_choiceSource.ReleaseChoiceWatcher(this);
		_registration.Dispose();
		_tcs.TrySetCanceled();
	}
}
