/*
 * Detects whether server data still sits in an older folder than the system folder an upgrade
 * targets. detectSplitBrainCondition takes the old folder from a settings file through
 * tryReadLegacySystemFolder, falling back to a fixed folder under the machine-wide application
 * data directory. It stops early when both paths resolve to the same directory or the old folder
 * is missing. Otherwise ArtifactCollector, LegacyArtifactExpander and ArtifactChecker run nested
 * over a fixed list of relative artifact paths, keeping each one found in the old folder as a
 * display string paired with its target path. The remaining classes forward curried string and
 * bool calls one argument at a time, and all steps log through the logger's stopLog.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Morph.Scheduler;

namespace Morph.PostInstall
{
	/// <summary>Helpers for split-brain detection during upgrade migration.</summary>
	[CompilationMapping(SourceConstructFlags.Module)]
	internal static partial class SplitBrainHelpers
	{
		/// <summary>
		/// Attempts to read the legacy SystemFolder path from settings.xml.
		/// Returns None if the file does not exist, cannot be parsed, or the element is missing or empty.
		/// </summary>
		internal static FSharpOption<string> tryReadLegacySystemFolder(string settingsXmlPath)
		{
			// Null is how F# represents None, so each early branch below yields None.
			FSharpOption<string> result;
			// Any exception while loading or reading, such as malformed XML or a denied file
			// access, is swallowed and also yields None, so callers see either None or a trimmed
			// path.
			try
			{
				if (!File.Exists(settingsXmlPath))
				{
					result = null;
				}
				else
				{
					XDocument document = XDocument.Load(settingsXmlPath);
					// Element on a document only looks at the root, so a file whose root element
					// has another name yields None.
					XElement settingsElement = document!.Element((XName)"MorphServerSettings");
					if (settingsElement == null)
					{
						result = null;
					}
					else
					{
						XElement systemFolderElement = settingsElement.Element((XName)"SystemFolder");
						if (systemFolderElement == null)
						{
							result = null;
						}
						else
						{
							string value = systemFolderElement.Value;
							// Empty or whitespace-only text yields None; otherwise surrounding
							// whitespace is trimmed, e.g. "  D:\Data  " becomes Some "D:\Data".
							result = ((value != null && string.IsNullOrWhiteSpace(value)) ? null : (string.IsNullOrWhiteSpace(value) ? FSharpOption<string>.None : FSharpOption<string>.Some(value.Trim())));
						}
					}
				}
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Detects split-brain condition by comparing the legacy SystemFolder (from settings.xml)
		/// with the target system folder. Returns a tuple: (legacyFolderPath, list of ("legacyPath (description)", targetPath) pairs for artifacts that still exist in the old location).
		/// </summary>
		internal static Tuple<string, FSharpList<Tuple<string, string>>> detectSplitBrainCondition(MigrationLogger logger, string targetSysFolder)
		{
			logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Target system folder: %s"))!.Invoke(targetSysFolder!));
			// The fallback root is a fixed folder under the machine-wide application data
			// directory, and settings.xml is looked for in its config subfolder.
			string programDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TordaNix Server");
			logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Program data root: %s"))!.Invoke(programDataRoot!));
			string settingsXmlPath = Path.Combine(programDataRoot, "config", "settings.xml");
			FSharpOption<string> legacySystemFolder = tryReadLegacySystemFolder(settingsXmlPath);
			string resolvedFolder;
			// A usable SystemFolder entry wins; otherwise the fallback root itself is treated as
			// the old folder.
			if (legacySystemFolder != null)
			{
				resolvedFolder = legacySystemFolder.Value;
			}
			else
			{
				logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<string, Unit, string, string, Unit>("[SplitBrain] No legacy SystemFolder in settings.xml, using program data root")));
				resolvedFolder = programDataRoot;
			}
			string legacyFolder = resolvedFolder;
			logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Legacy program data folder: %s"))!.Invoke(legacyFolder!));
			// Both paths are made absolute and stripped of trailing separators before a
			// case-insensitive comparison, e.g. "D:\Data\" and "d:\data" compare equal, so the
			// same folder written two ways is not reported as split. An invalid path makes
			// GetFullPath throw out of this method.
			string normalizedLegacy = Path.GetFullPath(legacyFolder!).TrimEnd(new char[2] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
			string normalizedTarget = Path.GetFullPath(targetSysFolder!).TrimEnd(new char[2] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
			if (string.Equals(normalizedLegacy!, normalizedTarget!, StringComparison.OrdinalIgnoreCase))
			{
				logger.stopLog.Log(LogRecordType.Info, "[SplitBrain] Paths are identical - no split-brain condition");
				// The returned folder is the unnormalized legacy value, not the trimmed form,
				// paired with an empty list.
				return new Tuple<string, FSharpList<Tuple<string, string>>>(legacyFolder, FSharpList<Tuple<string, string>>.Empty);
			}
			logger.stopLog.Log(LogRecordType.Info, "[SplitBrain] Paths differ - checking for split-brain artifacts");
			// A missing old folder also means nothing to report; that case falls through to the
			// return after this block.
			if (Directory.Exists(legacyFolder))
			{
				logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Legacy folder exists: %s"))!.Invoke(legacyFolder!));
				// Thirteen relative paths, each with a description used in the report; every entry
				// passes through expandArtifactRelativePaths, whose list result lets one entry map
				// to any number of checked paths.
				FSharpList<Tuple<string, string>> artifactsToCheck = FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\settings.xml", "Server settings file"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\registry.xml", "Server registry file"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\configurations.db", "Configurations database"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\DataTypesMap.xml", "Data types map"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\identities.db", "Identities database"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\mapped.xml", "Drive mappings file"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\mapped.*.xml", "Drive mappings file per Worker"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config\\whg_key_store", "Webhook gateway keystore folder"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("journal.db", "Server journal"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("servervault", "Credentials vault"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("spacelessrepo", "Spaceless connectors repository"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("Other logs", "'Other' logs folder"), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("Spaces", "Spaces folder"), FSharpList<Tuple<string, string>>.Empty)))))))))))));
				// Collect runs over a one-element list holding the old folder; ArtifactCollector
				// reads only its first item, so the description there does not affect the check.
				// The result concatenates the kept pairs of all artifacts in list order.
				FSharpList<Tuple<string, string>> problematicArtifacts = ListModule.Collect<Tuple<string, string>, Tuple<string, string>>(new ArtifactCollector(logger, targetSysFolder, artifactsToCheck), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>(legacyFolder, "Legacy ProgramData folder"), FSharpList<Tuple<string, string>>.Empty));
				int artifactCount = problematicArtifacts!.Length;
				logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("[SplitBrain] Total problematic artifacts found: %d"))!.Invoke(artifactCount));
				return new Tuple<string, FSharpList<Tuple<string, string>>>(legacyFolder, problematicArtifacts);
			}
			logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Legacy folder does not exist: %s"))!.Invoke(legacyFolder!));
			return new Tuple<string, FSharpList<Tuple<string, string>>>(legacyFolder, FSharpList<Tuple<string, string>>.Empty);
		}

		/// <summary>
		/// Forwards a bool to Inner and returns its string unchanged.
		/// </summary>
		[Serializable]
		internal sealed class BoolToStringWrapper : FSharpFunc<bool, string>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<bool, string> Inner;

			[DebuggerNonUserCode]
			internal BoolToStringWrapper(FSharpFunc<bool, string> inner)
			{
				this.Inner = inner;
			}

			public override string Invoke(bool arg)
			{
				return Inner!.Invoke(arg);
			}
		}

		/// <summary>
		/// After the first bool, wraps the returned function in BoolToStringWrapper so the second
		/// bool also passes through a wrapper.
		/// </summary>
		[Serializable]
		internal sealed class BoolCurriedWrapper : FSharpFunc<bool, FSharpFunc<bool, string>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<bool, FSharpFunc<bool, string>> Inner;

			[DebuggerNonUserCode]
			internal BoolCurriedWrapper(FSharpFunc<bool, FSharpFunc<bool, string>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<bool, string> Invoke(bool arg)
			{
				FSharpFunc<bool, string> next = Inner!.Invoke(arg);
				return new BoolToStringWrapper(next);
			}
		}

		/// <summary>
		/// Peels one string and hands the rest to BoolCurriedWrapper, matching a string, bool, bool
		/// tail.
		/// </summary>
		[Serializable]
		internal sealed class StringBoolCurriedWrapper : FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>> Inner;

			[DebuggerNonUserCode]
			internal StringBoolCurriedWrapper(FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<bool, FSharpFunc<bool, string>> Invoke(string arg)
			{
				FSharpFunc<bool, FSharpFunc<bool, string>> next = Inner!.Invoke(arg);
				return new BoolCurriedWrapper(next);
			}
		}

		/// <summary>
		/// Peels the first string of a string, string, bool, bool chain, the same shape as the
		/// artifact log format used in ArtifactChecker.
		/// </summary>
		[Serializable]
		internal sealed class StringStringBoolCurriedWrapper : FSharpFunc<string, FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>>> Inner;

			[DebuggerNonUserCode]
			internal StringStringBoolCurriedWrapper(FSharpFunc<string, FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>> Invoke(string arg)
			{
				FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>> next = Inner!.Invoke(arg);
				return new StringBoolCurriedWrapper(next);
			}
		}

		[Serializable]
		internal sealed class StringFuncWrapper : FSharpFunc<string, string>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, string> Inner;

			[DebuggerNonUserCode]
			internal StringFuncWrapper(FSharpFunc<string, string> inner)
			{
				this.Inner = inner;
			}

			public override string Invoke(string arg)
			{
				return Inner!.Invoke(arg);
			}
		}

		/// <summary>
		/// Wraps a two-string function so each string is applied in turn; ArtifactChecker uses it
		/// for the "%s (%s)" display text.
		/// </summary>
		[Serializable]
		internal sealed class StringCurriedWrapper : FSharpFunc<string, FSharpFunc<string, string>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, FSharpFunc<string, string>> Inner;

			[DebuggerNonUserCode]
			internal StringCurriedWrapper(FSharpFunc<string, FSharpFunc<string, string>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<string, string> Invoke(string arg)
			{
				FSharpFunc<string, string> next = Inner!.Invoke(arg);
				return new StringFuncWrapper(next);
			}
		}

		/// <summary>
		/// Checks one resolved relative path under both folders and yields Some only when it exists
		/// in the old folder; whether it also exists in the target changes only the log line, not
		/// the result.
		/// </summary>
		[Serializable]
		internal sealed class ArtifactChecker : FSharpFunc<string, FSharpOption<Tuple<string, string>>>
		{
			public MigrationLogger logger;

			public string targetSysFolder;

			public string legacyFolder;

			public string description;

			[DebuggerNonUserCode]
			internal ArtifactChecker(MigrationLogger logger, string targetSysFolder, string legacyFolder, string description)
			{
				this.logger = logger;
				this.targetSysFolder = targetSysFolder;
				this.legacyFolder = legacyFolder;
				this.description = description;
			}

			public override FSharpOption<Tuple<string, string>> Invoke(string resolvedRelativePath)
			{
				// If the relative path is rooted, Path.Combine returns it unchanged, so legacy and
				// target paths become the same path.
				string legacyPath = Path.Combine(legacyFolder, resolvedRelativePath);
				string targetPath = Path.Combine(targetSysFolder, resolvedRelativePath);
				bool existsInLegacy = SplitBrainHelpers.pathExists(legacyPath);
				bool existsInTarget = SplitBrainHelpers.pathExists(targetPath);
				logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<bool, FSharpFunc<bool, string>>>>, Unit, string, string, Tuple<string, string, bool, bool>>("[SplitBrain] Artifact '%s' (%s): in legacy=%b in target=%b"))!.Invoke(description).Invoke(legacyPath)
						.Invoke(existsInLegacy)
						.Invoke(existsInTarget));
				// None makes ListModule.Choose drop this path from the results.
				if (!existsInLegacy)
				{
					return null;
				}
				FSharpFunc<string, FSharpFunc<string, string>> formatter = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s (%s)"));
				// Applies the formatter to legacyPath and then description, e.g.
				// "D:\Old\journal.db (Server journal)", and pairs that display text with the
				// target path such as "E:\New\journal.db".
				return FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(item1: FSharpFunc<string, string>.InvokeFast(new StringCurriedWrapper(formatter), legacyPath, description), item2: targetPath));
			}
		}

		/// <summary>
		/// For one (relative path, description) entry, gets the concrete relative paths from
		/// expandArtifactRelativePaths against the old folder and keeps, in the order returned,
		/// those ArtifactChecker yields Some for.
		/// </summary>
		[Serializable]
		internal sealed class LegacyArtifactExpander : FSharpFunc<Tuple<string, string>, FSharpList<Tuple<string, string>>>
		{
			public MigrationLogger logger;

			public string targetSysFolder;

			public string legacyFolder;

			[DebuggerNonUserCode]
			internal LegacyArtifactExpander(MigrationLogger logger, string targetSysFolder, string legacyFolder)
			{
				this.logger = logger;
				this.targetSysFolder = targetSysFolder;
				this.legacyFolder = legacyFolder;
			}

			public override FSharpList<Tuple<string, string>> Invoke(Tuple<string, string> tupledArg)
			{
				string relativePath = tupledArg.Item1;
				string description = tupledArg.Item2;
				return ListModule.Choose<string, Tuple<string, string>>(new ArtifactChecker(logger, targetSysFolder, legacyFolder, description), SplitBrainHelpers.expandArtifactRelativePaths(legacyFolder, relativePath));
			}
		}

		/// <summary>
		/// Logs the folder being scanned, then concatenates the kept pairs for every entry of
		/// artifactsToCheck in list order; the captured list is read on each call and never
		/// changed.
		/// </summary>
		[Serializable]
		internal sealed class ArtifactCollector : FSharpFunc<Tuple<string, string>, FSharpList<Tuple<string, string>>>
		{
			public MigrationLogger logger;

			public string targetSysFolder;

			public FSharpList<Tuple<string, string>> artifactsToCheck;

			[DebuggerNonUserCode]
			internal ArtifactCollector(MigrationLogger logger, string targetSysFolder, FSharpList<Tuple<string, string>> artifactsToCheck)
			{
				this.logger = logger;
				this.targetSysFolder = targetSysFolder;
				this.artifactsToCheck = artifactsToCheck;
			}

			public override FSharpList<Tuple<string, string>> Invoke(Tuple<string, string> tupledArg)
			{
				string legacyFolder = tupledArg.Item1;
				logger.stopLog.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("[SplitBrain] Checking artifacts in: %s"))!.Invoke(legacyFolder));
				return ListModule.Collect<Tuple<string, string>, Tuple<string, string>>(new LegacyArtifactExpander(logger, targetSysFolder, legacyFolder), artifactsToCheck);
			}
		}
	}
}
