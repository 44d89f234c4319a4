/*
 * Supplies fixed defaults without reading any configuration: a batch size and a retry count of 20
 * each, and a maximum batch count of 99.
 */
#pragma warning disable CS8981

using Microsoft.FSharp.Core;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class ConfigDefaults
{
	[System.Diagnostics.DebuggerNonUserCode]
	internal static int GetDefaultBatchSize()
	{
		return 20;
	}

	[System.Diagnostics.DebuggerNonUserCode]
	internal static int GetDefaultRetryCount()
	{
		return 20;
	}

	[System.Diagnostics.DebuggerNonUserCode]
	internal static int GetMaxBatchCount()
	{
		return 99;
	}
}
