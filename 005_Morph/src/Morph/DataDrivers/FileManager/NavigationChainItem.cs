/*
 * An immutable breadcrumb entry pairing a folder's name with its full path. Both are required to
 * be non-null, but empty strings are accepted.
 */
using System;

namespace Morph.DataDrivers.FileManager {
	public class NavigationChainItem {

		private readonly string folderName;
		private readonly string folderPath;

		public NavigationChainItem(string folderName, string folderPath) {
			if (folderName == null) {
				throw new ArgumentNullException(nameof(folderName));
			}
			if (folderPath == null) {
				throw new ArgumentNullException(nameof(folderPath));
			}
			this.folderName = folderName;
			this.folderPath = folderPath;
		}

		public string FolderName {
			get {
				return folderName;
			}
		}

		public string FolderPath {
			get {
				return folderPath;
			}
		}
	}
}
