namespace Morph.CSContracts
{
    public enum DecimalSeparator
    {
        /// <summary>
        /// AdhereTo_AUX_StandardSetting leaves the separator to AUX instead of fixing it.
        /// </summary>
        Dot = 0, // Represents source default decimal separator which is dot ('.')
        Point = Dot, // the name other code of the same version reads for Dot
        Period = Dot, // the name another version of the catalog client reads for Dot
        Comma = 1, // Represents source default decimal separator which is comma (',')
        AdhereTo_AUX_StandardSetting = 2 // Represents {*_DecimalSep:NONE:Auto} call to AUX
    }
}
