/*
 * Pairs a display title with a conflict resolution. Equality and hashing look only at the
 * resolution and ignore the title. Each static property returns a new instance, so choices must be
 * compared by value.
 */
using System;

namespace Morph.DataDrivers.FileManager.Conflicts;

public class FileTaskChoice : IEquatable<FileTaskChoice>
{
	private readonly string _title;
	private readonly FileTaskConflictResolution _resolution;

	public FileTaskChoice(string title, FileTaskConflictResolution resolution)
	{
		_title = title;
		_resolution = resolution;
	}

	public string Title
	{
		get => _title;
	}

	public FileTaskConflictResolution Resolution
	{
		get => _resolution;
	}

	public static FileTaskChoice Abort
	{
		get => new FileTaskChoice("Abort", FileTaskConflictResolution.Abort);
	}

	public static FileTaskChoice Fail
	{
		get => new FileTaskChoice("Fail", FileTaskConflictResolution.Fail);
	}

	public static FileTaskChoice Ignore
	{
		get => new FileTaskChoice("Ignore", FileTaskConflictResolution.TryIgnoreFailure);
	}

	/// <summary>
	/// Overwrite shares TryIgnoreFailure with Ignore, so the two compare equal and hash alike, and
	/// a set holding one reports the other as present.
	/// </summary>
	public static FileTaskChoice Overwrite
	{
		get => new FileTaskChoice("Overwrite", FileTaskConflictResolution.TryIgnoreFailure);
	}

	public static FileTaskChoice Skip
	{
		get => new FileTaskChoice("Skip", FileTaskConflictResolution.Skip);
	}

	public static FileTaskChoice Rename
	{
		// The title differs from the property name, which does not matter for equality because
		// only the resolution counts.
		get => new FileTaskChoice("Keep both", FileTaskConflictResolution.Rename);
	}

	public bool Equals(FileTaskChoice other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		return Resolution == other.Resolution;
	}

	public override bool Equals(object obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		if (obj.GetType() != GetType())
		{
			return false;
		}

		return Equals((FileTaskChoice)obj);
	}

	/// <summary>
	/// Agrees with Equals, which looks only at the resolution, so equal choices always share a hash
	/// code.
	/// </summary>
	public override int GetHashCode()
	{
		return (int)Resolution;
	}

	public static bool operator ==(FileTaskChoice left, FileTaskChoice right)
	{
		// Calls object.Equals, which handles nulls and then reaches the overridden Equals above.
		return Equals(left, right);
	}

	public static bool operator !=(FileTaskChoice left, FileTaskChoice right)
	{
		return !Equals(left, right);
	}
}
