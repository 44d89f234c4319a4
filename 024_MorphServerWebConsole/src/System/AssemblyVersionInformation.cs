/*
 * Declares assembly-level metadata attributes and repeats the same values as internal constants,
 * so code can read them at compile time without reflection.
 */
using System.Reflection;

[assembly: AssemblyCompany("TordaNix Inc.")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCopyright("Copyright © 2015-2026 TordaNix Inc.")]
[assembly: AssemblyFileVersion("6.1.0.3")]
[assembly: AssemblyMetadata("githash", "4d4eab")]
[assembly: AssemblyVersion("6.1.0.3")]
[assembly: AssemblyTrademark("TordaNix")]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        /// Each constant is a literal copy of its attribute above; nothing links them, so changing
        /// a value needs both edits.
        /// </summary>
        internal const string AssemblyVersion = "6.1.0.3";
        internal const string AssemblyFileVersion = "6.1.0.3";
        internal const string AssemblyMetadata_githash = "4d4eab";
        internal const string AssemblyMetadata_buildConfiguration = "Release";
        internal const string AssemblyCopyright = "Copyright © 2015-2026 TordaNix Inc.";
        internal const string AssemblyCompany = "TordaNix Inc.";
        internal const string AssemblyTrademark = "TordaNix";
    }
}
