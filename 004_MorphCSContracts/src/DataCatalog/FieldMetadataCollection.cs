/*
 * Specializes the XML-persistable collection for FieldMetadataItem, overriding only the
 * ElementName its base class uses.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
    public class FieldMetadataCollection : XmlPersistableCollection<FieldMetadataItem>
    {
        public FieldMetadataCollection()
        {
        }
        protected override string ElementName
        {
            get
            {
                return bs.vg(-496215159);
            }
        }
    }
}
