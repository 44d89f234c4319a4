using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Type-safe abstraction of a constant for a const cell automaton. Operates on value semantics, no alloc.
/// </summary>
public struct InPlaceCellConst
{
    /// <summary>
    /// Enum flag defining the concrete data
    /// </summary>
    public CellConstFlag Flag;
    public decimal DecimalVal;
    public string TextVal;
    public string ErrorVal;


    /// <summary>
    /// Value equality
    /// </summary>
    public bool Equals(InPlaceCellConst other)
    {
        // Kinds never cross-match, so decimal 1 and text "1" differ.
        if (Flag != other.Flag)
            return false;

        return Flag switch
        {
            CellConstFlag.Decimal => DecimalVal == other.DecimalVal,
            CellConstFlag.Text => string.Equals(TextVal, other.TextVal, StringComparison.Ordinal),
            CellConstFlag.Error => string.Equals(ErrorVal, other.ErrorVal, StringComparison.Ordinal),
            _ => true // Bool and Nothing have no other state
        };
    }

    /// <summary>
    /// Checks a decimal
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckDec(decimal v)
    {
        // Nothing means unset: the first typed check latches its kind and value, and later checks
        // only compare. The struct is mutated in place, so checking a copy latches only the copy.
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = CellConstFlag.Decimal;
            DecimalVal = v;
        }

        return Flag == CellConstFlag.Decimal && DecimalVal == v;
    }

    /// <summary>
    /// Checks a text
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Check(string v)
    {
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = CellConstFlag.Text;
            TextVal = v;
        }

        return Flag == CellConstFlag.Text && TextVal == v;
    }

    /// <summary>
    /// Checks a text
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Check(ReadOnlySpan<char> v)
    {
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = CellConstFlag.Text;
            TextVal = v.ToString();
        }

        // A latched null TextVal reads as an empty span and matches an empty input.
        return Flag == CellConstFlag.Text && TextVal.AsSpan().SequenceEqual(v);
    }

    /// <summary>
    /// Checks an error
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckError(string v)
    {
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = CellConstFlag.Error;
            ErrorVal = v;
        }

        return Flag == CellConstFlag.Error && ErrorVal == v;
    }

    /// <summary>
    /// Checks a boolean
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Check(bool v)
    {
        // true latches Boolean and false latches NA, so after Check(true) a Check(false) returns
        // false.
        var semanticFlag = v ? CellConstFlag.Boolean : CellConstFlag.NA;
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = semanticFlag; 
        }
        return Flag == semanticFlag;
    }

    /// <summary>
    /// Checks a null or empty. No distinction.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckNothing()
    {
        // CheckNothing never latches: it is true only while unset, and a later typed check can
        // still latch.
        if (Flag == CellConstFlag.Nothing)
        {
            Flag = CellConstFlag.Nothing;
        }
        return Flag == CellConstFlag.Nothing;
    }

    public bool IsNothing => Flag == CellConstFlag.Nothing;
}
