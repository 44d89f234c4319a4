namespace Morph.CSContracts.ReferenceBooks.Countries;

/// <summary>
/// One state (province, county) of a country's state list: its name and its two-letter code, by which
/// CountryStates.KnownStatesList finds it.
/// </summary>
public sealed class State
{
    public State(string name, string twoLetterCode)
    {
        Name = name;
        TwoLetterCode = twoLetterCode;
    }

    public string Name { get; }

    public string TwoLetterCode { get; }

    public override string ToString() => Name;
}
