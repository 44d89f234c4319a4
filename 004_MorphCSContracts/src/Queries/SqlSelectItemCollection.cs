using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// The output columns of a query model, in the order of the SELECT list.
    /// </summary>
    public class SqlSelectItemCollection : Collection<SqlSelectItem>
    {
        public SqlSelectItemCollection()
        {
        }

        public SqlSelectItemCollection(IEnumerable<SqlSelectItem> items)
        {
            AddRange(items);
        }

        public void AddRange(IEnumerable<SqlSelectItem> items)
        {
            foreach (var item in items.ToList())
                Add(item);
        }

        /// <summary>
        /// The item of that name, or null.
        /// </summary>
        public SqlSelectItem FindByName(string name)
        {
            return this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// The item of that name that is a table column, or null.
        /// </summary>
        public SqlSelectItem FindColumn(string name)
        {
            return this.FirstOrDefault(i => i.Type == SqlSelectItemType.Column && string.Equals(i.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// The item of that name that is a calculated field (an expression), or null.
        /// </summary>
        public SqlSelectItem FindExpression(string name)
        {
            return this.FirstOrDefault(i => i.Type == SqlSelectItemType.Expression && string.Equals(i.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gives the expression item of oldName the name newName (the query builder renames the output of a
        /// calculated field when its name is edited); nothing happens when no such item is selected.
        /// </summary>
        public void RenameExpression(string oldName, string newName)
        {
            var item = FindExpression(oldName);
            if (item != null)
                item.Name = newName;
        }

        /// <summary>
        /// The items that are table columns.
        /// </summary>
        public IEnumerable<SqlSelectItem> Columns => this.Where(i => i.Type == SqlSelectItemType.Column);

        public SqlSelectItemCollection Clone()
        {
            return new SqlSelectItemCollection(this.Select(i => i.Clone()));
        }

        public void Read(XElement data)
        {
            Clear();
            if (data == null)
                return;
            foreach (var element in data.Elements("Item"))
            {
                var item = new SqlSelectItem();
                item.Read(element);
                Add(item);
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, this.Select(i => i.Save("Item")));
        }
    }
}
