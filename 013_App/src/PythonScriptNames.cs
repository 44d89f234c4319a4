/// <summary>
/// The names a Python script step's properties are notified and saved under: each the name of its property.
/// </summary>
internal static class PythonScriptPropertyNames
{
    public const string ScriptPath = "ScriptPath";
    public const string ScriptName = "ScriptName";
    public const string DisplayName = "DisplayName";
    public const string DisplayPath = "DisplayPath";
    public const string PythonEnvironmentType = "PythonEnvironmentType";
    public const string VirtualEnvPath = "VirtualEnvPath";
}

/// <summary>
/// The element a Python script step is saved in, below the step's root element.
/// </summary>
internal static class PythonScriptElementNames
{
    public const string BackupPythonScriptNode = "PythonScript";
}
