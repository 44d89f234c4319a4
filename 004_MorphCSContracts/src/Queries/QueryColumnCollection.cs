using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// The saved result column widths of a custom SQL query, keyed by field name.
    /// </summary>
    public class QueryColumnCollection : KeyedCollection<string, QueryColumn>
    {
        public QueryColumnCollection()
            : base(StringComparer.Ordinal)
        {
        }

        public QueryColumnCollection(IEnumerable<QueryColumn> columns)
            : this()
        {
            foreach (var column in columns)
                Add(column);
        }

        protected override string GetKeyForItem(QueryColumn item)
        {
            return item.Name;
        }

        /// <summary>
        /// Sets the width of the column of that name, adding the column when there is none yet.
        /// </summary>
        public void AddOrUpdate(string name, int width)
        {
            if (TryGetValue(name, out var column))
                column.Width = width;
            else
                Add(new QueryColumn(name, width));
        }

        /// <summary>
        /// A copy holding copies of the columns.
        /// </summary>
        public QueryColumnCollection Clone()
        {
            return new QueryColumnCollection(this.Select(c => c.Clone()));
        }

        public void Read(XElement data)
        {
            Clear();
            if (data == null)
                return;
            foreach (var element in data.Elements("Column"))
            {
                var column = new QueryColumn();
                column.Read(element);
                if (!Contains(column.Name))
                    Add(column);
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, this.Select(c => c.Save("Column")));
        }
    }
}
