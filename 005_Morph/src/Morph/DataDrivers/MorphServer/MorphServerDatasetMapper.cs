/*
 * Turns a sequence of items into dataset columns: each mapper tuple gives a column name, a value
 * selector and an optional format, and Map runs every item through every selector before
 * converting each filled column into a Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// Simplifies mapping from Sdk dto objects to a straightforward and readable dataset
    /// </summary>
    public class MorphServerDatasetMapper<TItem>
    {
        public MorphServerDatasetMapper(params (string, Func<TItem, object> , ColumnFormat?)[] mappers)
        {
            // The tuple's name is used for both the ProtoColumn and its MetaColumn, and a missing
            // format becomes the default ColumnFormat value.
            _mappers = mappers.Select(a => new ColumnBinding()
                { ColFabric = new ProtoColumn(a.Item1, new MetaColumn(a.Item1, a.Item3.GetValueOrDefault())), Resolver = a.Item2 }).ToArray();
        }

        private readonly ColumnBinding[] _mappers;

        public Field[] Map(IEnumerable<TItem> items)
        {
            // Values are added item by item, so each column gets one value per item, in the same
            // order as the input.
            foreach (var item in items)
                foreach (var mapper in _mappers)
                    mapper.ColFabric.AddObject(mapper.Resolver(item), false);
            return _mappers.Select(a => a.ColFabric.ToField()).ToArray();
        }

        private sealed class ColumnBinding
        {
            public ProtoColumn ColFabric;
            public Func<TItem, object> Resolver;
        }
    }
}
