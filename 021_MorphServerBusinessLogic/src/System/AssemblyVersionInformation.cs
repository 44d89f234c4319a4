/*
 * Holds assembly version, file version, source hash, build configuration and ownership text as
 * internal compile-time constants, declared in the System namespace.
 */
namespace System {
	static class AssemblyVersionInformation {
		internal const string AssemblyVersion = "6.1.0.3";
		internal const string AssemblyFileVersion = "6.1.0.3";
		internal const string AssemblyMetadata_githash = "4d4eab";
		internal const string AssemblyMetadata_buildConfiguration = "Release";
		internal const string AssemblyCopyright = "Copyright © 2015-2026 TordaNix Inc.";
		internal const string AssemblyCompany = "TordaNix Inc.";
		internal const string AssemblyTrademark = "TordaNix";
	}
}
