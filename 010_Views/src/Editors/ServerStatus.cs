/*
 * Declares connection, panel and operation state enumerations, silencing missing-XML-comment
 * warning 1591 for everything below.
 */
#pragma warning disable 1591

namespace Editors
{
	internal enum ConnectionState
	{
		Unknown,
		NotConfigured,
		Connecting,
		Connected,
		Failed
	}

	public enum ToolPanel
	{
		ErrorsDialog,
		Sidebar,
		Launcher
	}

	public enum OperationState
	{
		NotStarted,
		Started,
		Completed,
		Failed
	}
}
