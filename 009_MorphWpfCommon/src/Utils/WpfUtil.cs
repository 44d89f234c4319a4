namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// The WPF utility under the name the WPF common files use; its members are those of
    /// <see cref="Morph.CSContracts.Util.WpfUtil"/>.
    /// </summary>
    public class WpfUtil : Morph.CSContracts.Util.WpfUtil
    {
    }
}
