/*
 * Describes one conflict met by a file task: its type, a message, the choices on offer and an
 * optional answer fixed in advance from a configured setting. Each WithPredefinedResolution
 * overload maps one setting enum to a choice, changes this conflict and returns it, so the call
 * can be chained onto the constructor. An Ask setting leaves the predefined resolution as it was,
 * which is null on a new conflict.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Morph.DataDrivers.FileManager.Conflicts;

public class FileTaskConflict : IFileTaskConflict
{
	private readonly FileTaskConflictType _conflictType;
	private readonly string _message;
	/// <summary>
	/// The set is keyed by resolution, so two offered choices with the same resolution, such as
	/// Overwrite and Ignore, are kept as one.
	/// </summary>
	private readonly HashSet<FileTaskChoice> _availableChoices;
	private FileTaskChoice _predefinedResolution;

	public FileTaskConflict(FileTaskConflictType conflictType, string message,
		params IEnumerable<FileTaskChoice> availableChoices)
	{
		_conflictType = conflictType;
		_message = message;
		// The choices are copied into a new set, so later changes to the passed collection do not
		// reach this conflict.
		_availableChoices = availableChoices.ToHashSet();
	}

	public FileTaskConflictType ConflictType
	{
		get => _conflictType;
	}

	public string Message
	{
		get => _message;
	}

	public HashSet<FileTaskChoice> AvailableChoices
	{
		get => _availableChoices;
	}


	/// <summary>
	/// Stays null until an overload sets a choice for a setting other than Ask.
	/// </summary>
	public FileTaskChoice PredefinedResolution
	{
		get => _predefinedResolution;
	}


	private void SetPredefinedResolution(FileTaskChoice result)
	{
		_predefinedResolution = result;
	}


	public FileTaskConflict WithPredefinedResolution(OnDownloadedFileExists onDownloadedFileExists)
	{
		switch (onDownloadedFileExists)
		{
			case OnDownloadedFileExists.Overwrite:
				SetPredefinedResolution(FileTaskChoice.Overwrite);
				break;
			case OnDownloadedFileExists.Skip:
				SetPredefinedResolution(FileTaskChoice.Skip);
				break;
			// Case order does not matter in a C# switch: Ask still reaches its own label, and only
			// values outside the named members throw.
			default:
				throw new ArgumentOutOfRangeException(nameof(onDownloadedFileExists), onDownloadedFileExists, null);
			// Ask does not clear a resolution set by an earlier call.
			case OnDownloadedFileExists.Ask:
				// No predefined resolution
				break;
		}

		return this;
	}

	public FileTaskConflict WithPredefinedResolution(OnUploadedFileExists onUploadedFileExists)
	{
		switch (onUploadedFileExists)
		{
			case OnUploadedFileExists.Overwrite:
				SetPredefinedResolution(FileTaskChoice.Overwrite);
				break;
			case OnUploadedFileExists.Skip:
				SetPredefinedResolution(FileTaskChoice.Skip);
				break;
			case OnUploadedFileExists.Fail:
				SetPredefinedResolution(FileTaskChoice.Fail);
				break;
			// Rename maps to the choice titled "Keep both". Upload settings also offer Fail and
			// Rename, which the download and copy overloads lack.
			case OnUploadedFileExists.Rename:
				SetPredefinedResolution(FileTaskChoice.Rename);
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(onUploadedFileExists), onUploadedFileExists, null);
			case OnUploadedFileExists.Ask:
				// No predefined resolution
				break;
		}

		return this;
	}

	public FileTaskConflict WithPredefinedResolution(OnCopiedFileExists onCopiedFileExists)
	{
		switch (onCopiedFileExists)
		{
			case OnCopiedFileExists.Overwrite:
				SetPredefinedResolution(FileTaskChoice.Overwrite);
				break;
			case OnCopiedFileExists.Skip:
				SetPredefinedResolution(FileTaskChoice.Skip);
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(onCopiedFileExists), onCopiedFileExists, null);
			case OnCopiedFileExists.Ask:
				// No predefined resolution
				break;
		}
		
		return this;
	}

	/// <summary>
	/// A missing file on delete offers Fail, Ignore (the file is passed over) or Ask.
	/// </summary>
	public FileTaskConflict WithPredefinedResolution(OnDeletedFileNotFound onDeletedFileNotFound)
	{
		switch (onDeletedFileNotFound)
		{
			case OnDeletedFileNotFound.Fail:
				SetPredefinedResolution(FileTaskChoice.Fail);
				break;
			case OnDeletedFileNotFound.Ignore:
				SetPredefinedResolution(FileTaskChoice.Ignore);
				break;
			case OnDeletedFileNotFound.Ask:
				// No predefined resolution
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(onDeletedFileNotFound), onDeletedFileNotFound, null);
		}

		return this;
	}

	/// <summary>
	/// Calls to this method are compiled only in DEBUG builds. It throws when the setting enum does
	/// not match the conflict type, for example an OnDownloadedFileExists value for an
	/// UploadedFileExistsAlready conflict. The other conflict types pass without a check.
	/// </summary>
	[Conditional("DEBUG")]
	private static void DebugAssert<TResolution>(FileTaskConflictType type, TResolution value)
	{
		switch (type)
		{
			case FileTaskConflictType.UploadedFileExistsAlready:
				if (value is not OnUploadedFileExists)
					throw new ArgumentException(
						$"Expecting OnUploadedFileExists, but got {typeof(TResolution)}, add a respective WithPredefinedResolution overload");
				break;
			case FileTaskConflictType.DownloadedFileExistsAlready:
				if (value is not OnDownloadedFileExists)
					throw new ArgumentException(
						$"Expecting OnDownloadedFileExists, but got {typeof(TResolution)}, add a respective WithPredefinedResolution overload");
				break;
			case FileTaskConflictType.DeletedFileMissing:
				if (value is not OnDeletedFileNotFound)
					throw new ArgumentException(
						$"Expecting OnDeletedFileNotFound, but got {typeof(TResolution)}, add a respective WithPredefinedResolution overload");
				break;
			case FileTaskConflictType.DownloadedFileMissing:
			case FileTaskConflictType.RenamedFileExistsAlready:
			case FileTaskConflictType.RenamedFileMissing:
				break;
		}
	}
}
