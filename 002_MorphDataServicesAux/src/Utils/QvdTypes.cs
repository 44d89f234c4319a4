namespace Morph.DataServices.Aux.Utils
{
    /// <summary>
    /// The type byte that leads each symbol of a QVD symbol table.
    /// </summary>
    public enum QvdType : byte
    {
        /// <summary>Ends the symbol table; not a symbol.</summary>
        NullTerm = 0,
        /// <summary>A 4-byte little-endian integer.</summary>
        Int = 1,
        /// <summary>An 8-byte little-endian double.</summary>
        Double = 2,
        /// <summary>A zero-terminated UTF-8 string.</summary>
        Text = 4,
        /// <summary>A 4-byte integer followed by its zero-terminated text.</summary>
        DualInt = 5,
        /// <summary>An 8-byte double followed by its zero-terminated text.</summary>
        DualDouble = 6
    }

    /// <summary>
    /// Receives the symbols of a QVD symbol table in file order.
    /// </summary>
    public interface IQvdVocabVisitor
    {
        /// <summary>
        /// Read after the first dual symbol: when true, later dual symbols are reported as plain
        /// numbers and their text is skipped.
        /// </summary>
        bool ShouldSkipDualText { get; }

        void OnInt(int i);
        void OnDouble(double d);
        void OnText(string s);
        void OnDualInt(int i, string s);
        void OnDualDouble(double d, string s);
        /// <summary>Called for a type byte that is none of the known ones.</summary>
        void OnUnknown();
        /// <summary>Called when a symbol runs past the end of the data, or the count does not match.</summary>
        void OnOutOfBounds();
    }

    /// <summary>
    /// Where one field's symbol index sits in a QVD row record: the bit offset inside the first
    /// byte it touches, its width and the mask of that width.
    /// </summary>
    public struct QvdVectorDefinition
    {
        public int BitOffsetInByte;
        public int BitWidth;
        public uint Mask;
    }
}
