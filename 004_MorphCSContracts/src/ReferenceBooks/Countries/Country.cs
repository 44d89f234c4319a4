/*
 * Holds one country's reference data: its name, its two-letter, three-letter and numeric codes
 * (all kept as strings), and how its states are handled. The constructor passes each value to a
 * private Init_ helper without any checks, and the getters expose the values read-only.
 */
namespace Morph.CSContracts.ReferenceBooks.Countries;

public sealed class Country
{
    public Country(string name, string twoLetterCode, string threeLetterCode, string numericCode, CountryStates countryStatesType = null)
    {
        Init_Name(name);
        Init_TwoLetterCode(twoLetterCode);
        Init_ThreeLetterCode(threeLetterCode);
        Init_NumericCode(numericCode);
        // A null argument falls back to NoStateRequired, so CountryStates is never null.
        this.countryStates = countryStatesType ?? new CountryStates.NoStateRequired();
    }

    public string Name
    {
        get { return name; }
    }
    private void Init_Name(string a) { this.name = a; }
    private string name;

    public string TwoLetterCode
    {
        get { return twoLetterCode; }
    }
    private void Init_TwoLetterCode(string a) { this.twoLetterCode = a; }
    private string twoLetterCode;

    public string ThreeLetterCode
    {
        get { return threeLetterCode; }
    }
    private void Init_ThreeLetterCode(string a) { this.threeLetterCode = a; }
    private string threeLetterCode;

    public string NumericCode
    {
        get { return numericCode; }
    }
    private void Init_NumericCode(string a) { this.numericCode = a; }
    private string numericCode;

    public CountryStates CountryStates
    {
        get { return countryStates; }
    }
    private readonly CountryStates countryStates;
}
