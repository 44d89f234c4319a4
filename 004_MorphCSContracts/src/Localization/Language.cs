namespace Morph.CSContracts
{
    /// <summary>
    /// The language the programs show their texts in (Localizer.Language). English, the zero value, is the one
    /// language the callers name; a language name that does not parse falls back to it.
    /// </summary>
    public enum Language
    {
        English
    }
}
