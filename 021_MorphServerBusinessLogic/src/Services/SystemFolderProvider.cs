using System;
using System.IO;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services;

/// <summary> An interface for a service that provides the location of the system folder. </summary>
public interface ISystemFolderProvider
{
	/// <summary> Gets the root folder of the system folder location. </summary>
	string Root { get; }
}

/// <summary> Provides the location of the system folder. </summary>
public class SystemFolderProvider : ISystemFolderProvider
{
	/// <summary> The name of the environment variable that defines the system folder location. </summary>
	public const string EnvironmentVariableName = "TORDANIX_SYSFOLDER";

	readonly string _root;

	/// <summary> Constructs an instance of <see cref="SystemFolderProvider"/>. </summary>
	/// <param name="fileSystem">An instance of <see cref="IFileSystem"/>.</param>
	/// <param name="cliSystemFolder">The system folder location provided by CLI arguments.</param>
	/// <param name="isWebConsole">A flag indicating whether the system folder should be fetched from Environment Variable or CLI arguments.</param>
	/// <exception cref="InvalidOperationException"></exception>
	public SystemFolderProvider(IFileSystem fileSystem, string? cliSystemFolder = null, bool isWebConsole = true)
	{
		if(fileSystem == null)
			throw new ArgumentNullException(nameof(fileSystem));

		// For the Web Console app, first try getting the path from arguments of the command line.
		if(isWebConsole && !string.IsNullOrWhiteSpace(cliSystemFolder)) // Check is not empty, in case user specifies the empty string as an argument: --sysfolder=""
		{
			// The value is trimmed before it is validated, so " C:\data " is checked and stored as
			// "C:\data".
			var cliSystemFolderPath = cliSystemFolder.Trim();
			ValidatePath(fileSystem, cliSystemFolderPath, "CLI argument");
			_root = NormalizePath(cliSystemFolderPath);
			// A command-line value, when present, takes precedence and the environment variable is
			// not read. An invalid command-line path throws instead of falling back.
			return;
		}
		
		// Then for both apps, try getting the path from the environment variable
		// A machine-wide variable exists on Windows only; elsewhere the variable is read from the process environment.
		var environmentValue = Environment.GetEnvironmentVariable(EnvironmentVariableName, OperatingSystem.IsWindows() ? EnvironmentVariableTarget.Machine : EnvironmentVariableTarget.Process);
		// Whitespace-only values count as unset and fall through to the error below.
		if(!string.IsNullOrWhiteSpace(environmentValue)) // Check is not empty, in case user specifies the empty string as an environment variable: TORDANIX_SYSFOLDER=""
		{
			var environmentValue2 = environmentValue.Trim();
			ValidatePath(fileSystem, environmentValue2, "environment variable");
			_root = NormalizePath(environmentValue2);
			return;
		}

		// For the Web Console app, indicate that the system folder is not configured and how to set it
		if(isWebConsole)
		{
			// Construction fails when no source is configured, so Root is never null on an
			// instance.
			throw new InvalidOperationException(
				"System folder is not configured. Please set the TORDANIX_SYSFOLDER environment variable or use the --sysfolder=... command-line argument.");
		}

		// For the Agent app, indicate that the system folder is not configured
		throw new InvalidOperationException("System folder is not configured. The TORDANIX_SYSFOLDER environment variable must be set.");
	}

	/// <inheritdoc/>
	public string Root => _root;

	/// <summary>
	/// The path is checked before normalization: it must be rooted and must already exist in the
	/// injected file system.
	/// </summary>
	void ValidatePath(IFileSystem fileSystem,string path, string source)
	{
		// Validate if the path is absolute
		if(!Path.IsPathRooted(path))
			throw new InvalidOperationException($"System folder path from {source} must be an absolute path. Got: '{path}'");

		// Validate if the path exists
		if(!fileSystem.Directory.Exists(path))
			throw new InvalidOperationException($"System folder path from {source} does not exist: '{path}'");
	}

	/// <summary>
	/// For example, "C:\data\..\sys\" becomes "C:\sys". The trailing separator is removed so that
	/// later comparisons and joins are consistent.
	/// </summary>
	static string NormalizePath(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
}
