/*
 * A list of key/value pairs read from XML child elements named GenericSenderAction. Each pair
 * takes its key from the Key attribute and its value from the Default attribute.
 */
#region

using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using KeyValuePair = Morph.CSContracts.KeyValuePair;

#endregion

public sealed class KeyValuePairList : KeyValuePairCollection
{
    public KeyValuePairList() : base() 
    {
        this.KeyAttributeName = "Key";
        this.ValueAttributeName = "Default";
    }

    public KeyValuePairList(System.Collections.Generic.IEnumerable<KeyValuePair> items) : this()
    {
        // Chains to the default constructor first, so the attribute names are set before the items
        // are added.
        this.AddRange(items);
    }

    protected override string ElementName => "GenericSenderAction";

    public override void Read(System.Xml.Linq.XElement element)
    {
        // Reading replaces the contents. A null element leaves the list empty.
        this.Clear();
        if (element is null) return;
        foreach (var kvola in element.Elements(this.ElementName))
        {
            var keyValuePair = new KeyValuePair()
            {
                KeyAttributeName = this.KeyAttributeName,
                ValueAttributeName = this.ValueAttributeName
            };
            keyValuePair.Read(kvola);
            this.Add(keyValuePair);
        }
    }

    public KeyValuePairList Clone()
    {
        // Each item is cloned, so the copy shares no pair objects with this list.
        return new KeyValuePairList(this.Select(x => x.Clone()));
    }
}
