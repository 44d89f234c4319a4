using Morph.FSContracts;

namespace Morph.DataDrivers.Integrators
{
    public partial class DynamicProtoColumn
    {
        /// <summary>
        /// The kind of JSON value a mapped column was first given (NA until a value sets it).
        /// </summary>
        public enum MappingTypeHint
        {
            NA,
            None,
            Object,
            Array,
            Number,
            String,
            Text,
            Boolean,
            Date,
            Bytes,
            Guid,
            Uri,
            Timespan,
        }

        public DynamicProtoColumn(string name, int startingLength, MetaColumn metaColumn) : base(name, metaColumn)
        {
            this.startingLength = startingLength;
        }

        /// <summary>True once the column was given a value (a back-filled or padded empty cell is none).</summary>
        public bool HasAnything => lastValue != null;

        private MappingTypeHint typeHint;

        public MappingTypeHint TypeHint => typeHint;

        public void SetTypeHint(MappingTypeHint value)
        {
            typeHint = value;
        }

        /// <summary>
        /// A column of the given name holding only empty cells, <paramref name="length"/> rows long.
        /// </summary>
        public static DynamicProtoColumn CreateColumnOfNothing(string name, int length)
        {
            var column = new DynamicProtoColumn(name, 0);
            column.Postfill(length);
            return column;
        }
    }
}
