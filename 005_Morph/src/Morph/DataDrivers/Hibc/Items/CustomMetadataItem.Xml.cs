namespace Morph.DataDrivers.Hibc.Items
{
    public partial class CustomMetadataItem
    {
        // The names MetadataXmlBuilder writes.
        public static string XmlAttributeKey = "Key";
        public static string XmlValue = "Value";
        public static string XmlAttributeColumnFormatHint = "Format";
    }
}
