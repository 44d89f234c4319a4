/*
 * A token covering the half-open range Start to End of the trimmed sample, with its kind and
 * candidate formats.
 */
namespace Morph.DataServices.Aux.DateTimeFormat;

public struct Token
{
    public int Start;
    public int End;
    public TokenFlag Kind;
    public TokenFmt Format;

    public int Length => End - Start;
}
