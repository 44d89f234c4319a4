/*
 * Collects a file task's waiting conflict prompts and the user's answers. Each waiting prompt is a
 * watcher registered under its conflict type. Choose hands one answer to every registered watcher
 * and can remember it per conflict type, so later conflicts of those types are answered at once
 * without a prompt. Listeners are told when the set of waiting watchers becomes empty or
 * non-empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileManager.Conflicts;

public class FileTaskChoiceManager
{
	private readonly FileTask _fileTask;
	/// <summary>
	/// Remembered answers per conflict type; only Choose with doThisForTheRest fills this.
	/// </summary>
	private readonly ConcurrentDictionary<FileTaskConflictType, FileTaskChoice> _currentConflictResolutions =
		new ConcurrentDictionary<FileTaskConflictType, FileTaskChoice>();

	private readonly ConcurrentDictionary<FileTaskChoiceWatcher, FileTaskConflictType> _choiceWatchers =
		new ConcurrentDictionary<FileTaskChoiceWatcher, FileTaskConflictType>();

	/// <summary>
	/// Null until the first notification, so the first notification always raises the event
	/// whatever the value.
	/// </summary>
	private bool? _hasPendingChoices;

	private readonly object _pendingChoicesLock = new object();

	public FileTaskChoiceManager(FileTask fileTask)
	{
		_fileTask = fileTask;
	}

	public bool HasPendingChoices
	{
		get => _choiceWatchers.Count > 0;
	}

	public Task<FileTaskChoice[]> GetAvailableChoices(CancellationToken token)
	{
		var choices = new HashSet<FileTaskChoice>();
		// The set merges choices by resolution, so choices from different conflicts that share a
		// resolution appear once.
		foreach (var watcher in _choiceWatchers)
			choices.UnionWith(watcher.Key.Choices);
		return Task.FromResult(choices.ToArray());
	}

	public Task Choose(FileTaskChoice choice, bool doThisForTheRest, CancellationToken token)
	{
		// The answer is stored for every conflict type still waiting before any watcher is
		// completed.
		if (doThisForTheRest)
		{
			foreach (var watcher in _choiceWatchers)
				_currentConflictResolutions[watcher.Value] = choice;
		}

		// A watcher whose conflict does not offer this choice is cancelled rather than answered.
		foreach (var watcher in _choiceWatchers)
			watcher.Key.Choose(choice);

		return Task.CompletedTask;
	}

	public FileTaskChoice PeekExistingChoiceForConflict(FileTaskConflict conflict)
	{
		if (conflict is null)
			throw new ArgumentNullException(nameof(conflict));
		return
			_currentConflictResolutions.TryGetValue(conflict.ConflictType, out var choice) ? choice : null;
	}

	public async Task<FileTaskChoice> RequestChoiceInteractive(FileTaskConflict conflict)
	{
		if (conflict is null)
			throw new ArgumentNullException(nameof(conflict));

		// A remembered answer for this conflict type skips the prompt entirely.
		if (
			_currentConflictResolutions.TryGetValue(
				conflict.ConflictType, out var choice))
			return choice;

		try
		{
			_fileTask.AddPendingConflict(conflict);
			// Disposing the watcher on exit removes it from its manager's waiting set. The finally
			// block then withdraws the pending conflict, whether the wait ended with an answer, a
			// cancellation or an exception.
			using var watcher = await _fileTask.CreateChoiceWatcher(conflict);
			return await watcher;
		}
		finally
		{
			_fileTask.ClearPendingConflict(conflict);
		}
	}

	public Task<FileTaskChoiceWatcher> CreateChoiceWatcher(FileTaskConflict conflict)
	{
		FileTaskChoiceWatcher watcher = null;
		try
		{
			// The watcher is cancelled along with the file task's token.
			watcher = new FileTaskChoiceWatcher(this, conflict, _fileTask.Cancellation.Token);
			_choiceWatchers.TryAdd(watcher, conflict.ConflictType);
			return Task.FromResult(watcher);
		}
		catch (Exception)
		{
			watcher?.Dispose();
			throw;
		}
		finally
		{
			// The notification runs in finally, so listeners are told even when creating the
			// watcher fails.
			lock (_pendingChoicesLock)
				OnHasPendingChoicesChanged(HasPendingChoices);
		}
	}

	public void ReleaseChoiceWatcher(FileTaskChoiceWatcher watcher)
	{
		if (watcher is null)
			throw new ArgumentNullException(nameof(watcher));
		// Removing a watcher that is not present does nothing, and the notification then raises no
		// event because the state is unchanged.
		_choiceWatchers.TryRemove(watcher, out _);
		lock (_pendingChoicesLock)
			OnHasPendingChoicesChanged(HasPendingChoices);
	}

	public event Action<bool> HasPendingChoicesChanged;

	protected virtual void OnHasPendingChoicesChanged(bool hasPendingChoices)
	{
		// Notifies only on a real change. The check and the update are done under one lock.
		lock (_pendingChoicesLock)
		{
			if (hasPendingChoices == _hasPendingChoices)
				return;
			HasPendingChoicesChanged?.Invoke(hasPendingChoices);
			_hasPendingChoices = hasPendingChoices;
		}
	}
}
