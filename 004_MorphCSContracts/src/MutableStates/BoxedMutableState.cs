/*
 * Carries a payload as raw XML text together with an expected type id, without parsing the payload
 * on assignment. The overridden save writes only an empty element and the overridden read ignores
 * its input. The payload is instead emitted by SerializeAsBoxed, which tags the payload's root
 * with the row version and last-update time. Cloning copies all four values.
 */
using System.Globalization;
using System.Xml.Linq;

namespace Morph.CSContracts.MutableStates
{
    [MutableStateTypeId("box")]
    public class BoxedMutableState : MutableState
    {
        private string expectedTypeid;
        private string boxedPayloadXml;

        public BoxedMutableState() 
        {
        }

        public string ExpectedTypeid
        {
            get {return expectedTypeid; }
            set { expectedTypeid = value; }
        }

        public string BoxedPayloadXml
        {
            get { return boxedPayloadXml; }
            set { boxedPayloadXml = value; }
        }

        // serialization 

        protected override XElement SaveInternal(string name)
        {
            return new XElement(name);
        }

        protected override void ReadInternal(XElement data)
        {
        }

        protected override MutableState CloneInternal()
        {
            return new BoxedMutableState
            {
                ExpectedTypeid = ExpectedTypeid,
                BoxedPayloadXml = BoxedPayloadXml,
                LastUpdated = LastUpdated,
                RowVersion = RowVersion
            };
        }

        public string SerializeAsBoxed()
        {
            // XElement.Parse throws on null, empty or malformed payload text.
            var x = XElement.Parse(BoxedPayloadXml);
            // SetAttributeValue replaces any attribute of the same name that is already on the
            // payload root, so serializing twice never duplicates the tags.
            x.SetAttributeValue("otag_rowver", RowVersion.ToString());
            // The round-trip format keeps the full precision and the kind, so a UTC time ends in
            // "Z".
            x.SetAttributeValue("otag_lastupd", LastUpdated.ToString("o", CultureInfo.InvariantCulture));
            return x.ToString();
        }
    }
}
