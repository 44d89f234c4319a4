using System.Runtime.CompilerServices;
using System.IO;
using System;

namespace Morph.Server.BusinessLogic.Helper {

	/// <summary>
	/// Mirrors the rules of Path.IsPathFullyQualified so a path can be classified the same way
	/// whatever the checks need.
	/// </summary>
	internal class PathUtilityHelperInternal
	{
		public static bool IsPathFullyQualified(string path)
		{
			// Only the public entry point checks for null; IsPartiallyQualified assumes a non-null
			// path.
			if (path == null) throw new ArgumentNullException(nameof(path));
			if (!OperatingSystem.IsWindows()) return Path.IsPathFullyQualified(path);
			return !IsPartiallyQualified(path);
		}

		internal static bool IsPartiallyQualified(string path)
		{
			if (path.Length < 2) {
				// It isn't fixed, it must be relative.  There is no way to specify a fixed
				// path with one character (or less).
				return true;
			}

			if (IsDirectorySeparator(path[0])) {
				// There is no valid way to specify a relative path with two initial slashes or
				// \? as ? isn't valid for drive relative paths and \??\ is equivalent to \\?\
				return path[1] != '?' && !IsDirectorySeparator(path[1]);
			}

			// The only way to specify a fixed path that doesn't begin with two slashes
			// is the drive, colon, slash format- i.e. C:\
			return !((path.Length >= 3)
				&& (path[1] == Path.VolumeSeparatorChar)
				&& IsDirectorySeparator(path[2])
				// To match old behavior we'll check the drive character for validity as the path is technically
				// not qualified if you don't have a valid drive. "=:\" is the "=" file's default data stream.
				&& IsValidDriveChar(path[0]));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsDirectorySeparator(char c)
			=> c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;

		internal static bool IsValidDriveChar(char value)
			=> (value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z');
	}
}
