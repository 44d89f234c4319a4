/*
 * Holds two thread counts, which can be set only inside this assembly, along with current debug
 * text and stored ServerDebugInfo. The last two have defaults, so they start out non-null.
 */
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.WebConsole.ViewModels;

public class ServerDebugInfoViewModel
{
		public int WorkerThreads { get; internal set; }
		public int CompletionPortThreads { get; internal set; }

		public string CurrentDebugInfo { get; set; } = string.Empty;

		public ServerDebugInfo StoredDebugInfo { get; set; } = new ServerDebugInfo();
}
