/// <summary>
/// Starts a file, document or web address through the operating system shell, optionally with
/// arguments. Any exception is reported in an error dialog tied to the given owner instead of being
/// thrown. An empty or null file name does nothing.
/// </summary>
internal static class ProcessLauncher {
	public static void StartProcess(string fileName, string arguments, global::System.Windows.DependencyObject owner) {
		try {
			if (!string.IsNullOrEmpty(fileName)) {
				global::System.Diagnostics.ProcessStartInfo processStartInfo = new global::System.Diagnostics.ProcessStartInfo
				{
					FileName = fileName,
					UseShellExecute = true
				};
				if (!string.IsNullOrEmpty(arguments)) {
					processStartInfo.Arguments = arguments;
				}
				// Because UseShellExecute is true, documents and web addresses open in whatever
				// handler the system has registered for them.
				global::System.Diagnostics.Process.Start(processStartInfo);
			}
		}
		catch (global::System.Exception ex) {
			global::MessageDialogs.ShowError("Start It failed with error " + ex.Message + ".", owner);
		}
	}

	public static void OpenWithPrefix(string target, global::System.Windows.DependencyObject owner) {
		// The target is appended to a fixed download base address without encoding, so it must
		// already be a valid path segment.
		StartProcess("https://downloads.example/releases/" + target, null, owner);
	}

	public static void OpenTarget(string target, global::System.Windows.DependencyObject owner) {
		StartProcess(target, null, owner);
	}
}
