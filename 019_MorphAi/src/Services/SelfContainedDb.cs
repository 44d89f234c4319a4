using System;
using System.IO;

namespace Morph.Ai.Services;

/// <summary>
/// A database that stands in one file beside the program (the embeddings of the action search,
/// <see cref="Resources.AiResourcesRoot.EmbeddingsDbFileName"/>). A relative name is taken from
/// the folder of this assembly.
/// </summary>
public class SelfContainedDb
{
	public SelfContainedDb(string fileName)
	{
		if (string.IsNullOrWhiteSpace(fileName))
			throw new ArgumentException("The database file name is empty", nameof(fileName));
		FilePath = Path.IsPathRooted(fileName)
			? fileName
			: Path.Combine(Path.GetDirectoryName(typeof(SelfContainedDb).Assembly.Location) ?? AppContext.BaseDirectory, fileName);
	}

	/// <summary>
	/// The full path of the database file.
	/// </summary>
	public string FilePath { get; }
}
