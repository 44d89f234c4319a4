/*
 * A key/value collection read from XML: each Property child of the given element becomes one pair,
 * keyed by its name attribute with its display attribute as the value. Read clears the collection
 * first, so a null element leaves it empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

public sealed class KeyValuePairXmlCollection
    : Morph.CSContracts.KeyValuePairCollection
{
    public KeyValuePairXmlCollection()
    {
        KeyAttributeName = "name";
        ValueAttributeName = "display";
    }
    public KeyValuePairXmlCollection(IEnumerable<Morph.CSContracts.KeyValuePair> Collection) : this()
        => AddRange(Collection);
    protected override string ElementName => "Property";
    public override void Read(XElement? Element)
    {
        this.Clear();

        if (Element != null)
        {
            foreach (var propertyDisplayElement in Element.Elements(ElementName))
            {
                // Each pair is given the collection's attribute names before it reads, so it reads
                // name and display rather than any names of its own.
                var propertyAndDisplay = new Morph.CSContracts.KeyValuePair
                {
                    KeyAttributeName = KeyAttributeName,
                    ValueAttributeName = ValueAttributeName,
                };

                propertyAndDisplay.Read(propertyDisplayElement);
                this.Add(propertyAndDisplay);
            }
        }
    }
}
