/*
 * Builds a column whose values may start arriving after earlier rows were already produced. While
 * the base Length is still zero, the first typed Add backfills startingLength placeholder cells
 * before the real value. Postfill pads trailing rows using the type of the last non-null value
 * seen.
 */
using Morph.FSContracts;

namespace Morph.DataDrivers.Integrators
{
    public partial class DynamicProtoColumn : ProtoColumn
    {
        private readonly int startingLength;
        private object lastValue;

        public DynamicProtoColumn(string name, int startingLength) : base(name)
        {
            this.startingLength = startingLength;
        }

        public new void Add(decimal value)
        {
            HandleLength(value);
            base.Add(value);
        }

        public new void Add(string value)
        {
            HandleLength(value);
            base.Add(value);
        }
        public new void Add(bool value)
        {
            HandleLength(value);
            base.Add(value);
        }

        /// <summary>
        /// Runs before each base Add, so backfill only happens while the column is empty; e.g. with
        /// startingLength 3 and a first Add(true), three false cells go in ahead of true.
        /// </summary>
        private void HandleLength(object value)
        {
            // A null string leaves lastValue unchanged, so Postfill keeps the type of the last
            // real value.
            if (value != null)
            {
                lastValue = value;
            }
            if (Length != 0)
            {
                return;
            }
            for (int i = 0; i < startingLength; i++)
            {
                // Boolean columns are padded with false; every other type gets an empty cell from
                // AddNothing.
                if (value is bool)
                {
                    base.Add(false);
                }
                else
                {
                    base.AddNothing();
                }
            }
        }

        /// <summary>
        /// Pads rows added after the last value; if no value ever arrived, lastValue is null and empty
        /// cells are used.
        /// </summary>
        public void Postfill(int addedLength)
        {
            for (int i = 0; i < addedLength; i++)
            {
                // Postfill receives no value, so the type of the remembered last value decides the
                // padding.
                if (lastValue is bool)
                {
                    base.Add(false);
                }
                else
                {
                    base.AddNothing();
                }
            }
        }
    }
}
