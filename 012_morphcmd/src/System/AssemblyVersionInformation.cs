namespace System
{
    /// <summary>
    /// Shared version and metadata constants kept in one place; the assembly version and file
    /// version are kept equal here.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyFileVersion = "5.9.0.0";
        internal const string AssemblyVersion = "5.9.0.0";
        internal const string AssemblyMetadata_githash = "67e4d9";
        internal const string AssemblyMetadata_buildConfiguration = "Release";
        internal const string AssemblyCopyright = "Copyright © 2015-2025 TordaNix Inc.";
        internal const string AssemblyCompany = "TordaNix Inc.";
        internal const string AssemblyTrademark = "TordaNix";
    }
}
