using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.PostInstall;
using Morph.Scheduler;
using System;
using System.IO;

namespace FunctionClosures
{
	internal static partial class MigrationClosures
	{
		/// <summary>
		/// Unifies the system folder after the V6 split-brain check: each artifact
		/// <see cref="SplitBrainHelpers.detectSplitBrainCondition"/> found in the legacy folder is moved
		/// to its place in the target system folder. An artifact the target already holds is left in
		/// both places (the target's copy is the one the server uses) and reported as a warning, as
		/// Utils.moveFiles does. A failed move is logged and the next artifact is tried.
		/// </summary>
		internal static void MigrateSplitBrain(MigrationLogger logger, string targetSysFolder, FSharpList<Tuple<string, string>> migrationItems, string legacyFolder, Unit unitVar)
		{
			logger.stopLog.Log(LogRecordType.Info, $"[SplitBrain] Migrating {migrationItems.Length} artifact(s) from {legacyFolder} to {targetSysFolder}");
			foreach (var item in migrationItems)
			{
				// Item1 is the "legacy path (description)" text made for the log; the legacy path
				// itself is the target path's place under the legacy folder.
				var targetPath = item.Item2;
				var legacyPath = Path.Combine(legacyFolder, Path.GetRelativePath(targetSysFolder, targetPath));
				try
				{
					if (SplitBrainHelpers.pathExists(targetPath))
					{
						logger.stopLog.Log(LogRecordType.Warning, $"[SplitBrain] {item.Item1} also exists in the target {targetPath}. Skipped.");
						continue;
					}
					var targetParent = Path.GetDirectoryName(targetPath);
					if (!string.IsNullOrEmpty(targetParent))
						Directory.CreateDirectory(targetParent);
					if (!Directory.Exists(legacyPath))
						File.Move(legacyPath, targetPath);
					else if (string.Equals(Path.GetPathRoot(Path.GetFullPath(legacyPath)), Path.GetPathRoot(Path.GetFullPath(targetPath)), StringComparison.OrdinalIgnoreCase))
						Directory.Move(legacyPath, targetPath);
					else
					{
						// Directory.Move can't cross volumes: the folder is copied, then removed.
						copyFolder(legacyPath, targetPath);
						Directory.Delete(legacyPath, true);
					}
					logger.stopLog.Log(LogRecordType.Info, $"[SplitBrain] Moved {item.Item1} to {targetPath}");
				}
				catch (Exception ex)
				{
					logger.stopLog.Log(LogRecordType.Error, $"[SplitBrain] Unable to move {item.Item1} to {targetPath}: {ex.Message}");
				}
			}
		}

		internal static void copyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (var file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
			foreach (var folder in Directory.GetDirectories(source))
				copyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
		}
	}
}
