using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Morph.DataDrivers.Excel.Import.Model
{
    /// <summary>
    /// SharedStringsTable represents a set of strings shared across the file.
    /// </summary>
    public class SharedStringsTable
    {
        /// <summary>
        /// Entries are structs held in an array so that GetAndDecodeWithCache can update the cached
        /// value in place through a ref.
        /// </summary>
        private Entry[] _entries = Array.Empty<Entry>();

        /// <summary>
        /// Constructs a table from a <see cref="List{T}"/> of <see cref="Entry"/>
        /// </summary>
        /// <param name="list"></param>
        public SharedStringsTable(List<Entry> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            // Entries keep their Processed flags as given, so entries already marked processed are
            // never decoded again.
            _entries = list.ToArray();
        }

        /// <summary>
        /// Constructs a table from a <see cref="List{T}"/> of <see cref="string"/>
        /// </summary>
        /// <param name="list"></param>
        public SharedStringsTable(List<string> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            _entries = new Entry[list.Count];
            for (var i = 0; i < list.Count; i++)
            {
                // Elements of a new array start with Processed false, so every string is decoded
                // once, on first cached access.
                _entries[i].Value = list[i];
            }
        }

        /// <summary>
        /// Returns the number of entries.
        /// </summary>
        public int Count => _entries.Length;

        /// <summary>
        /// Returns true if there are no entries.
        /// </summary>
        public bool IsEmpty => _entries.Length == 0;

        /// <summary>
        /// Returns an entry value by index.
        /// </summary>
        /// <param name="index"></param>
        public string this[int index]
        {
            // Returns the stored value as it is, which is raw until GetAndDecodeWithCache has
            // decoded that entry.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _entries[index].Value;
        }

        /// <summary>
        /// Returns a decoded entry with the caching.
        /// </summary>
        /// <param name="index"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetAndDecodeWithCache(int index)
        {
            // Changes the array slot itself; a copy would decode again on every call. Calls from
            // several threads at once are not synchronized.
            ref var entry = ref _entries[index];
            if (entry.Processed) return entry.Value;
            return DecodeEntry(ref entry);
        }

        /// <summary>
        /// Kept out of line so that the inlined fast path stays small.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string DecodeEntry(ref Entry entry)
        {
            entry.Value = SheetHelper.DecodeXmlName(entry.Value);
            entry.Processed = true;
            return entry.Value;
        }

        /// <summary>
        /// Creates an empty table.
        /// </summary>
        public static SharedStringsTable CreateEmpty() => new SharedStringsTable(new List<string>());

        public struct Entry
        {
            public string Value;
            public bool Processed;

            public Entry(string value)
            {
                Processed = false;
                Value = value;
            }
        }
    }
}
