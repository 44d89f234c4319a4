namespace System
{
    /// <summary>
    /// Build metadata as compile-time constants. The assembly version and file version carry the
    /// same value.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyVersion = "6.1.0.3";
        internal const string AssemblyFileVersion = "6.1.0.3";
        internal const string AssemblyMetadata_githash = "4d4eab";
        internal const string AssemblyMetadata_buildConfiguration = "Release";
        internal const string AssemblyCopyright = "Copyright © 2015-2026 TordaNix Inc.";
        internal const string AssemblyCompany = "TordaNix Inc.";
        internal const string AssemblyTrademark = "TordaNix";
    }
}
