using System.Reflection;

namespace Morph.CSContracts
{
    public class AppUtil
    {
        /// <summary>
        /// Uses the given assembly, otherwise the entry assembly, which can be null in some hosts,
        /// otherwise the assembly that holds this code.
        /// </summary>
        static Assembly getExecutingAssembly(Assembly assembly)
        {
            return assembly
                ?? Assembly.GetEntryAssembly()
                ?? Assembly.GetExecutingAssembly();
        }

        public static string? GetApplicationProductName(Assembly? assembly = null)
        {
            var currentAssembly = getExecutingAssembly(assembly);
            if (currentAssembly is null) { return null; }

            // SingleOrDefault gives null when no product attribute is declared, and the as-cast
            // keeps the result typed for the null-conditional read.
            var attribute = currentAssembly.GetCustomAttributes(false).SingleOrDefault(o => o is AssemblyProductAttribute) as AssemblyProductAttribute;
            return attribute?.Product;
        }
        /// <summary>
        /// The title the application shows on its main window and dialogs: its product name (empty without one).
        /// </summary>
        public static string GetApplicationMainTitle(Assembly? assembly = null)
        {
            return GetApplicationProductName(assembly) ?? string.Empty;
        }
        public static string GetApplicationVersionString(Assembly? assembly = null)
        {
            return GetApplicationVersion(assembly)?.ToString() ?? string.Empty;
        }
        public static string GetApplicationVersionStringShort(Assembly? assembly = null)
        {
            var version = GetApplicationVersion(assembly);
            return version == null ? string.Empty : $"{version.Major}.{version.Minor}.{version.Build}";
        }
        public static Version? GetApplicationVersion(Assembly? assembly = null)
        {
            var currentAssembly = getExecutingAssembly(assembly);
            return currentAssembly?.GetName().Version;
        }
        public static string? GetApplicationCopyright(Assembly? assembly = null)
        {
            var currentAssembly = getExecutingAssembly(assembly);
            if (currentAssembly is null) { return null; }
            var attribute = currentAssembly.GetCustomAttributes(false).SingleOrDefault(o => o is AssemblyCopyrightAttribute) as AssemblyCopyrightAttribute;
            return attribute?.Copyright;
        }
        public static string? GetApplicationCompany(Assembly? assembly = null)
        {
            var currentAssembly = getExecutingAssembly(assembly);
            if (currentAssembly is null) { return null; }

            var attribute = currentAssembly.GetCustomAttributes(false).SingleOrDefault(o => o is AssemblyCompanyAttribute) as AssemblyCompanyAttribute;
            return attribute?.Company;
        }
        public static string? GetApplicationDescription(Assembly? assembly = null)
        {
            var currentAssembly = getExecutingAssembly(assembly);
            if (currentAssembly is null) { return null; }

            var attribute = currentAssembly.GetCustomAttributes(false).SingleOrDefault(o => o is AssemblyDescriptionAttribute) as AssemblyDescriptionAttribute;
            return attribute?.Description;
        }
    }
}
