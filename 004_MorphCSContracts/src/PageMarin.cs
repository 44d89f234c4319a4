namespace Morph.CSContracts
{
    /// <summary>
    /// The margin of a report page: NORMAL (a quarter inch) or the wider one (three quarters of an inch).
    /// </summary>
    public enum PageMarin
    {
        NORMAL,
        WIDE
    }
}
