using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// The meta columns of one action, by column name, and the lineage of its last run: which meta
    /// columns the action created and which it only modified. The meta columns outlive a run (their
    /// width, format and note are saved with the action); the lineage does not.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class MetaColumnStore
    {
        private const string MetaColumnElement = "metaColumn";

        private readonly Dictionary<string, MetaColumn> columns = new Dictionary<string, MetaColumn>(StringComparer.Ordinal);
        private readonly List<string> order = new List<string>();
        private readonly HashSet<MetaColumn> created = new HashSet<MetaColumn>(ReferenceEqualityComparer.Instance);
        private readonly HashSet<MetaColumn> involved = new HashSet<MetaColumn>(ReferenceEqualityComparer.Instance);

        public MetaColumnStore()
        {
        }

        /// <summary>
        /// The meta column of that name, created by this action; the flag tells whether the store
        /// held it already (from an earlier run or from the saved action).
        /// </summary>
        public Tuple<MetaColumn, bool> RequestNew(string name)
        {
            bool existed = columns.TryGetValue(name, out MetaColumn metaColumn);
            if (!existed)
            {
                metaColumn = new MetaColumn(name);
                Add(name, metaColumn);
            }
            created.Add(metaColumn);
            return new Tuple<MetaColumn, bool>(metaColumn, existed);
        }

        /// <summary>Records that the action took part in the column's values without creating it.</summary>
        public void Involved(MetaColumn metaColumn)
        {
            if (!created.Contains(metaColumn))
            {
                involved.Add(metaColumn);
            }
        }

        /// <summary>Created when this action made the column, Modified when it was involved in it, else Unaffected.</summary>
        public Lineage GetLineage(MetaColumn metaColumn)
        {
            if (created.Contains(metaColumn)) return Lineage.Created;
            if (involved.Contains(metaColumn)) return Lineage.Modified;
            return Lineage.Unaffected;
        }

        /// <summary>Forgets the lineage of the last run; the meta columns and their settings stay.</summary>
        public void Reset()
        {
            created.Clear();
            involved.Clear();
        }

        /// <summary>A store with copies of every meta column and the same lineage, sharing nothing with this one.</summary>
        public MetaColumnStore Clone()
        {
            var copy = new MetaColumnStore();
            foreach (string name in order)
            {
                MetaColumn original = columns[name];
                MetaColumn clone = original.Clone();
                copy.Add(name, clone);
                if (created.Contains(original)) copy.created.Add(clone);
                if (involved.Contains(original)) copy.involved.Add(clone);
            }
            return copy;
        }

        /// <summary>The meta columns as an element of that name, one child per column; null when the store is empty.</summary>
        public XElement Save(string name)
        {
            if (order.Count == 0)
            {
                return null;
            }
            var data = new XElement(XName.Get(name));
            foreach (string columnName in order)
            {
                MetaColumn metaColumn = columns[columnName];
                var element = new XElement(XName.Get(MetaColumnElement), new XAttribute("name", columnName));
                if (metaColumn.OriginalName != null && metaColumn.OriginalName != columnName)
                    element.Add(new XAttribute("originalName", metaColumn.OriginalName));
                if (metaColumn.Width != MetaColumn.DEFAULT_WIDTH)
                    element.Add(new XAttribute("width", metaColumn.Width.ToString(CultureInfo.InvariantCulture)));
                if (metaColumn.Format != ColumnFormat.NoFormat)
                    element.Add(new XAttribute("format", metaColumn.Format.ToString()));
                if (metaColumn.FormatOrigin != FormatOrigin.Autodetected)
                    element.Add(new XAttribute("formatOrigin", metaColumn.FormatOrigin.ToString()));
                if (!string.IsNullOrEmpty(metaColumn.Note))
                    element.Add(new XAttribute("note", metaColumn.Note));
                data.Add(element);
            }
            return data;
        }

        /// <summary>Reads the meta columns Save wrote, replacing those of the same name.</summary>
        public void Read(XElement data)
        {
            foreach (XElement element in data.Elements(XName.Get(MetaColumnElement)))
            {
                string name = Helper.xattr(element, "name");
                var metaColumn = new MetaColumn((string)element.Attribute("originalName") ?? name);
                string width = (string)element.Attribute("width");
                if (width != null) metaColumn.Width = int.Parse(width, CultureInfo.InvariantCulture);
                string format = (string)element.Attribute("format");
                if (format != null) metaColumn.Format = Enum.Parse<ColumnFormat>(format);
                string formatOrigin = (string)element.Attribute("formatOrigin");
                if (formatOrigin != null) metaColumn.FormatOrigin = Enum.Parse<FormatOrigin>(formatOrigin);
                metaColumn.Note = (string)element.Attribute("note") ?? string.Empty;
                if (columns.ContainsKey(name))
                {
                    columns[name] = metaColumn;
                }
                else
                {
                    Add(name, metaColumn);
                }
            }
        }

        private void Add(string name, MetaColumn metaColumn)
        {
            columns.Add(name, metaColumn);
            order.Add(name);
        }
    }
}
