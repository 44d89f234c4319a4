using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;

namespace Morph.PostInstall
{
	internal static partial class SplitBrainHelpers
	{
		/// <summary>
		/// True when a file or a folder stands at the path.
		/// </summary>
		internal static bool pathExists(string path) => File.Exists(path) || Directory.Exists(path);

		/// <summary>
		/// The relative paths an artifact entry stands for under the folder: the entry itself, or,
		/// when its last segment holds a wildcard (config\mapped.*.xml), every file there that matches
		/// it, in name order. The entries use backslashes; the paths returned use the platform's
		/// separator.
		/// </summary>
		internal static FSharpList<string> expandArtifactRelativePaths(string folder, string relativePath)
		{
			var normalized = relativePath.Replace('\\', Path.DirectorySeparatorChar);
			var name = Path.GetFileName(normalized);
			if (name.IndexOfAny(new[] { '*', '?' }) < 0)
				return FSharpList<string>.Cons(normalized, FSharpList<string>.Empty);

			var directory = Path.GetDirectoryName(normalized) ?? string.Empty;
			var searchFolder = Path.Combine(folder, directory);
			if (!Directory.Exists(searchFolder))
				return FSharpList<string>.Empty;
			return ListModule.OfSeq(Directory.GetFiles(searchFolder, name)
				.Select(Path.GetFileName)
				.OrderBy(n => n, StringComparer.Ordinal)
				.Select(n => Path.Combine(directory, n)));
		}
	}
}
