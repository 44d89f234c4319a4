namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// The WPF utility under the name the WPF common files use; its members are those of
    /// <see cref="Morph.CSContracts.Util.WpfUtil"/>.
    /// </summary>
    public class WpfUtil : Morph.CSContracts.Util.WpfUtil
    {
        /// <summary>
        /// The value of the entry assembly's metadata entry of that name (AssemblyMetadataAttribute), or null
        /// where the assembly carries none.
        /// </summary>
        public static string GetMetadataValue(string key)
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly == null)
                return null;
            foreach (System.Reflection.AssemblyMetadataAttribute attribute in assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
            {
                if (attribute.Key == key)
                    return attribute.Value;
            }
            return null;
        }
    }
}
