/*
 * A metadata key with its cell value and a format hint; the hint is the ColumnFormat default when
 * omitted.
 */
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    public struct MetaKeyValuePair
    {
        public string Key;
        public Cell Value;
        public ColumnFormat FormatHint;

        public MetaKeyValuePair(string key, Cell value, ColumnFormat fmt = default)
        {
            Key = key;
            Value = value;
            FormatHint = fmt;
        }

    }

}
