namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Represents the context to be used to start a <see cref="FileTask"/>.
/// </summary>
public class FileTaskStartContext
{
	/// <summary>
	/// Constructs a FileTask Start Context.
	/// </summary>
	/// <param name="tagBuilders">Tag builder functions to apply to the task.</param>
	/// <param name="fileTaskKind">Kind of the task.</param>
	public FileTaskStartContext(Dictionary<string, Func<FileTask, object>> tagBuilders, FileTaskKind fileTaskKind)
	{
		// The dictionary is kept by reference, not copied, so changes made by its owner show
		// through TagBuilders.
		this.tagBuilders = tagBuilders;
		TaskKind = fileTaskKind;
	}

	/// <summary>
	/// Builds an empty context with a given task kind.
	/// </summary>
	public static FileTaskStartContext Empty(FileTaskKind kind) => new(new(), kind);

	/// <summary>
	/// Gets or sets the specified task kind, indicating the category or type of the task.
	/// </summary>
	public FileTaskKind TaskKind
	{
		get => taskKind;
		set => taskKind = value;
	}

	/// <summary>
	/// Gets or sets the value indicating whether an exception is thrown upon errors during task execution.
	/// </summary>
	public bool ThrowOnErrors
	{
		get => throwOnErrors;
		set => throwOnErrors = value;
	}

	/// <summary>
	/// Gets the collection of tag builder functions, which define how tags should be constructed and associated with tasks.
	/// </summary>
	public Dictionary<string, Func<FileTask, object>> TagBuilders => tagBuilders;

	/// <summary>
	/// Kind of the task.
	/// </summary>
	FileTaskKind taskKind;
	bool throwOnErrors;
	readonly Dictionary<string, Func<FileTask, object>> tagBuilders;
}
