/*
 * Three application modes, each with its display text in a Description attribute.
 */
namespace Morph;

using System.ComponentModel;

internal enum AppMode {
	[Description("Workflow editor")]
	WorkflowEditor = 0,
	[Description("Explorer")]
	Explorer = 1,
	[Description("File manager")]
	FileManager = 2
}
