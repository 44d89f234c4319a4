/*
 * Saves a selection state to an XElement and reads it back.
 */
using System.Xml.Linq;

namespace Morph.CSContracts.Facets
{
    public interface ISerializableSelectionState
    {
        void Read(XElement data);

        XElement Save();
    }
}
