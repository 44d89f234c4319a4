using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Catalog {

    /// <summary>
    /// Maps collection of catalog items into a columnated representation - a dataset.
    /// </summary>
    public class CatalogItemDatasetMapper<TItem> {

        readonly Mapping [] mappings;

        /// <summary>
        /// Column order in the output follows the order of the mappers passed in. With no mappers,
        /// Map returns an empty array.
        /// </summary>
        public CatalogItemDatasetMapper(params (string ColumnName, Func<TItem, object> Property)[] mappers) {
            mappings = mappers
                .Select(static it => new Mapping {
                    Column = new ProtoColumn(it.ColumnName),
                    ItemProperty = it.Property
                })
                .ToArray();
        }

        /// <summary>
        /// Each call appends to the same ProtoColumn instances, so calling Map twice adds the
        /// second batch after the first. An empty sequence still yields one field per mapping.
        /// </summary>
        public Morph.FSContracts.Field[] Map(IEnumerable<TItem> items) {
            foreach (var item in items) {
                foreach (var mapper in mappings) {
                    mapper.Column.AddObject(mapper.ItemProperty(item));
                }
            }
            return mappings.Select(static it=>it.Column.ToField()).ToArray();
        }

        /// <summary>
        /// Mapping of a column definition to an item (catalog item, for instance) property.
        /// </summary>
        sealed class Mapping {
            public ProtoColumn Column { get; set; }
            public Func<TItem, object> ItemProperty { get; set; }
        }
    }
}
