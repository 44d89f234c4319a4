/*
 * Where a script lives, either the Python script's directory or elsewhere, with display
 * descriptions.
 */
using System.ComponentModel;

internal enum ScriptLocation {
	[Description("Python script's directory")]
	PythonScript = 0,
	[Description("Other")]
	Other = 1
}
