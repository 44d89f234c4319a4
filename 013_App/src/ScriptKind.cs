/// <summary>
/// Two script kinds: a project or a Python script.
/// </summary>
internal enum ScriptKind {
	Project = 0,
	PythonScript = 1
}
