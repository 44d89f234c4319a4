using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A named text value (a header, a URL or authorization parameter). Saved as an element with the attributes
    /// Key and Value.
    /// </summary>
    public class KeyValuePair : IXmlPersistable, IEquatable<KeyValuePair>
    {
        public KeyValuePair()
        {
        }

        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// The attribute names the pair is read and saved under (013 KeyValuePairXmlCollection uses name and display).
        /// </summary>
        public string KeyAttributeName { get; set; } = "Key";

        public string ValueAttributeName { get; set; } = "Value";

        public void Read(XElement data)
        {
            Key = (string)data.Attribute(KeyAttributeName) ?? string.Empty;
            Value = (string)data.Attribute(ValueAttributeName) ?? string.Empty;
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute(KeyAttributeName, Key ?? string.Empty), new XAttribute(ValueAttributeName, Value ?? string.Empty));
        }

        public KeyValuePair Clone()
        {
            return new KeyValuePair(Key, Value);
        }

        public bool Equals(KeyValuePair other)
        {
            return other != null && Key == other.Key && Value == other.Value;
        }

        public override bool Equals(object obj) => Equals(obj as KeyValuePair);

        public override int GetHashCode() => HashCode.Combine(Key, Value);

        public override string ToString() => Key + "=" + Value;
    }

    /// <summary>
    /// Named text values in order (names may repeat); each is saved as a KeyValuePair element.
    /// </summary>
    public class KeyValuePairCollection : XmlPersistableCollection<KeyValuePair>
    {
        public KeyValuePairCollection()
        {
        }

        public KeyValuePairCollection(IEnumerable<KeyValuePair> items) : base(items)
        {
        }

        protected override string ElementName => "KeyValuePair";

        /// <summary>
        /// The attribute names the pairs of this collection are read and saved under (see KeyValuePair).
        /// </summary>
        public string KeyAttributeName { get; set; } = "Key";

        public string ValueAttributeName { get; set; } = "Value";

        // Written under this collection's attribute names, which its Read (013 KeyValuePairXmlCollection) reads back.
        public override XElement Save(string name) => new XElement(name, this.Select(p =>
            new XElement(ElementName, new XAttribute(KeyAttributeName, p.Key ?? string.Empty), new XAttribute(ValueAttributeName, p.Value ?? string.Empty))));

        public KeyValuePairCollection Clone()
        {
            return new KeyValuePairCollection(this.Select(p => p.Clone()));
        }

        /// <summary>
        /// The names of the pairs, in order (a repeated name is listed each time).
        /// </summary>
        public IList<string> Keys => this.Select(p => p.Key).ToList();

        public bool ContainsKey(string key, bool ignoreCase)
        {
            return this.Any(p => string.Equals(p.Key, key, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }
    }
}
