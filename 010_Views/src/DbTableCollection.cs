/*
 * Keeps DbTable objects keyed by their full name and moves them to and from XML as one child
 * element per table.
 */
using Morph.CSContracts.Database;
using System.Collections.ObjectModel;
using System.Xml.Linq;

internal sealed class DbTableCollection : KeyedCollection<string, DbTable>
{
    public DbTableCollection()
    {
    }

    protected override string GetKeyForItem(DbTable table)
    {
        return table.FullName;
    }

    public DbTable FindByFullName(string fullName)
    {
        // A null or empty name returns null without a lookup, and the Contains check keeps the
        // indexer from throwing on a missing key.
        if (!string.IsNullOrEmpty(fullName) && Contains(fullName))
        {
            return base[fullName];
        }

        return null;
    }

    public void LoadFromXml(XElement element)
    {
        // Clearing first makes a load replace the contents; two tables with the same full name
        // make Add throw.
        Clear();
        // Descendants also matches nested elements with this name, not only direct children.
        foreach (XElement item in element.Descendants(ResourceStrings.ResolveString(548582903)))
        {
            DbTable table = new DbTable();
            table.Read(item);
            base.Add(table);
        }
    }

    public void SaveToXml(XElement element)
    {
        foreach (DbTable item in this)
        {
            XElement tableElement = new XElement(ResourceStrings.ResolveString(548582903));
            item.Save(tableElement);
            element.Add(tableElement);
        }
    }
}
