/// <summary>
/// Six levels: Sandbox (zero), then Module, File, Clipboard, Server and RaiseIssue.
/// </summary>
enum ExecutionLevel
{
	Sandbox,
	Module,
	File,
	Clipboard,
	Server,
	RaiseIssue
}
