/*
 * Exposes optional WPF extension data attached to a bound model.
 */
namespace Morph.CSContracts.WpfWrapper
{
    public interface IWpfBoundModel
    {
        WpfExtensionData? WpfExtensionData { get; }
    }
}
