/*
 * Integer-list configuration under a caller-given element name, adding no members.
 */
namespace Morph.CSContracts.Configuration {
    public class ColorPalette : IntListConfiguration {
        public ColorPalette(string name) : base(name) {
        }
    }
}
