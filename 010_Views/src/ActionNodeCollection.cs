/*
 * Stores action nodes keyed by each node's name paired with its enabled flag, and moves them to
 * and from XML. Loading replaces the whole contents from one container element. Saving writes a
 * container holding every node, but only when at least one node has actions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

internal sealed class ActionNodeCollection : KeyedCollection<Tuple<string, bool>, ActionNode>
{
    public ActionNodeCollection()
    {
    }

    /// <summary>
    /// The key is computed when the item is added. Changing a node's name or enabled state
    /// afterwards leaves it filed under its old key, so lookups by the new pair miss it.
    /// </summary>
    protected override Tuple<string, bool> GetKeyForItem(ActionNode item)
    {
        return new Tuple<string, bool>(item.Name, item.GetEnabled());
    }

    /// <summary>
    /// Returns null for a null or empty name, and for a pair that no node is keyed by. The bool is
    /// matched against each node's enabled flag.
    /// </summary>
    public ActionNode? FindByNameAndFlag(string name, bool isInput)
    {
        if (!string.IsNullOrEmpty(name))
        {
            var key = new Tuple<string, bool>(name, isInput);
            if (Contains(key))
            {
                return base[key];
            }
        }

        return null;
    }

    public void LoadFromXml(XElement element)
    {
        Clear();
        var xElement = element.Element(name: ResourceStrings.ResolveString(548582051));
        if (xElement != null)
        {
            var it = xElement.Descendants(name: ResourceStrings.ResolveString(548581953));
            foreach (var variableElement in it)
            {
                var variable = new ActionNode();
                variable.ReadXml(variableElement);
                // A second node with the same name and enabled flag makes Add throw, and the nodes
                // read before it stay in the collection.
                Add(variable);
            }
        }
    }

    public void SaveToXml(XElement element)
    {
        // When every node has no actions, nothing is written, not even an empty container, even
        // though nodes may be present.
        if (this.Any(v => !v.HasNoActions()))
        {
            var variablesElement = new XElement(name: ResourceStrings.ResolveString(548582051));
            element.Add(variablesElement);
            foreach (var variable in this)
            {
                var variableElement = new XElement(name: ResourceStrings.ResolveString(548581953));
                variable.WriteXml(variableElement);
                variablesElement.Add(variableElement);
            }
        }
    }
}
