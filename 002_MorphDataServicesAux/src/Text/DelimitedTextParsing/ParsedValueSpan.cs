using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

/// <summary>
/// One value of a parsed line: where it starts in the line buffer, how many chars it has, and
/// whether it was quoted.
/// </summary>
public readonly struct ParsedValueSpan
{
    public readonly int Start;
    public readonly int Length;
    public readonly bool Quoted;

    public ParsedValueSpan(int start, int length, bool quoted)
    {
        Start = start;
        Length = length;
        Quoted = quoted;
    }

    public bool IsEmpty => Length == 0;

    /// <summary>
    /// The length in the lower 15 bits (longer lengths lose their upper bits) and the quoted flag
    /// in bit 0x8000.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ushort AsUshortLossy() => (ushort)((Length & 0x7FFF) | (Quoted ? 0x8000 : 0));
}
