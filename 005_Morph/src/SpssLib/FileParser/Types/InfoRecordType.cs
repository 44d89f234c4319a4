namespace SpssLib.FileParser.Types
{
    /// <summary>
    /// Subtypes of the extension (type 7) records of a system file that the parser reads; any other
    /// subtype is skipped by its declared size.
    /// </summary>
    public enum InfoRecordType
    {
        MachineIntegerInfo = 3,
        MachineFloatingPointInfo = 4,
        LongVariableNames = 13,
        VeryLongStrings = 14,
        CharacterEncoding = 20
    }
}
