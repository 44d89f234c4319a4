using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// One named value handed to a run session (a header, a URL parameter, a form value); Value
    /// is None when the value is missing.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RunSessionInputValueItem : IEquatable<RunSessionInputValueItem>, IStructuralEquatable
    {
        internal readonly string _name;
        internal readonly FSharpOption<string> _value;

        public RunSessionInputValueItem(string name, FSharpOption<string> value)
        {
            _name = name;
            _value = value;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name => _name;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> Value => _value;

        public bool Equals(RunSessionInputValueItem obj)
            => obj is not null && string.Equals(_name, obj._name) && Equals(_value, obj._value);

        public override bool Equals(object obj) => Equals(obj as RunSessionInputValueItem);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as RunSessionInputValueItem);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((_value == null ? 0 : _value.Value?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((_name?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
    }

    /// <summary>
    /// The values of one input record of a run session ("httpRequest", "httpRequest.headers", ...),
    /// found by its Key.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RunSessionInputDataRecord : IEquatable<RunSessionInputDataRecord>, IStructuralEquatable
    {
        internal readonly string _key;
        internal readonly RunSessionInputValueItem[] _items;

        public RunSessionInputDataRecord(string key, RunSessionInputValueItem[] items)
        {
            _key = key;
            _items = items;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Key => _key;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public RunSessionInputValueItem[] Items => _items;

        /// <summary>
        /// The first item of the record with the given name (ordinal), or None.
        /// </summary>
        public FSharpOption<RunSessionInputValueItem> GetValueOption(string name)
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    if (item != null && string.Equals(item.Name, name))
                        return FSharpOption<RunSessionInputValueItem>.Some(item);
                }
            }
            return null;
        }

        public bool Equals(RunSessionInputDataRecord obj)
        {
            if (obj is null || !string.Equals(_key, obj._key)) return false;
            if (ReferenceEquals(_items, obj._items)) return true;
            if (_items is null || obj._items is null || _items.Length != obj._items.Length) return false;
            for (int i = 0; i < _items.Length; i++)
            {
                if (!Equals(_items[i], obj._items[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as RunSessionInputDataRecord);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as RunSessionInputDataRecord);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int items = 0;
            if (_items != null)
            {
                for (int i = 0; i < _items.Length && i < 18; i++)
                    items = -1640531527 + ((_items[i]?.GetHashCode() ?? 0) + ((items << 6) + (items >> 2)));
            }
            int num = -1640531527 + items;
            return -1640531527 + ((_key?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
    }

    /// <summary>
    /// The input records of a run session. Concat adds a record after the others; readers that
    /// index the records by key let the later record win, so this overrides a record of the same
    /// key.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class RunSessionInputDataRecordsSet
    {
        internal readonly RunSessionInputDataRecord[] item;

        public RunSessionInputDataRecordsSet(RunSessionInputDataRecord[] item)
        {
            this.item = item;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static RunSessionInputDataRecordsSet NewRunSessionInputDataRecordsSet(RunSessionInputDataRecord[] item) => new RunSessionInputDataRecordsSet(item);

        public int Tag => 0;

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public RunSessionInputDataRecord[] Item => item;

        /// <summary>The records of the set (its one field), as the API request samples read them.</summary>
        public RunSessionInputDataRecord[] Records => item;

        public RunSessionInputDataRecordsSet Concat(RunSessionInputDataRecord record)
        {
            var records = new RunSessionInputDataRecord[item.Length + 1];
            Array.Copy(item, records, item.Length);
            records[item.Length] = record;
            return new RunSessionInputDataRecordsSet(records);
        }
    }
}
