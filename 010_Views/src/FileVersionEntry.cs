/// <summary>
/// Describes one versioned file found on disk. It keeps the file's name, full path and last write
/// time, a display label built from that time, and a sequence number parsed from the name. Clone
/// gives a shallow copy.
/// </summary>
internal sealed class FileVersionEntry {
	private global::System.DateTime lastWriteTime;

	private int sequence;

	private string displayName = string.Empty;

	private string fullPath = string.Empty;

	private string fileName = string.Empty;

	public string DisplayName {
		get {
			return displayName;
		}
		private set {
			displayName = value;
		}
	}

	public FileVersionEntry(global::System.IO.FileInfo file) {
		SetFileName(file.Name);
		SetFullPath(file.FullName);
		SetLastWriteTime(file.LastWriteTime);
		// Files written today show only the 12-hour time; older files also show the date as
		// MM/dd/yyyy. The text around these values comes from resource strings.
		DisplayName = ((GetLastWriteTime().Date == global::System.DateTime.Today) ? $"{(global::ResourceStrings.ResolveString(548654999))}{GetLastWriteTime():hh:mm:ss tt}" : $"{(global::ResourceStrings.ResolveString(548655046))}{GetLastWriteTime():MM/dd/yyyy}{(global::ResourceStrings.ResolveString(548655082))}{GetLastWriteTime():hh:mm:ss tt}");
		SetSequence(ParseSequence(GetFileName()));
	}

	public string GetFullPath() {
		return fullPath;
	}

	private void SetFullPath(string value) {
		fullPath = value;
	}

	public string GetFileName() {
		return fileName;
	}

	private void SetFileName(string value) {
		fileName = value;
	}

	public global::System.DateTime GetLastWriteTime() {
		return lastWriteTime;
	}

	private void SetLastWriteTime(global::System.DateTime value) {
		lastWriteTime = value;
	}

	public int GetSequence() {
		return sequence;
	}

	public void SetSequence(int value) {
		sequence = value;
	}

	/// <summary>
	/// Returns -1 when the name has no ".json", has no underscore before it, or when the text after
	/// the last underscore does not parse as an integer.
	/// </summary>
	private int ParseSequence(string name) {
		int extensionIndex = name.IndexOf(".json");
		if (extensionIndex == -1) {
			return -1;
		}
		name = name.Substring(0, extensionIndex);
		int separatorIndex = name.LastIndexOf("_");
		if (separatorIndex == -1) {
			return -1;
		}
		// The part after the last underscore is cut out with StringUtil.Substring, using the
		// extension position as the second bound, and then parsed.
		if (!int.TryParse(global::Morph.CSContracts.Util.StringUtil.Substring(name, separatorIndex + 1, extensionIndex), out var result)) {
			return -1;
		}
		return result;
	}

	public FileVersionEntry Clone() {
		// All fields are strings or values, so changing a field on the copy through SetSequence
		// does not change the original.
		return (FileVersionEntry)MemberwiseClone();
	}
}
