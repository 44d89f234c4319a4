namespace Morph.CSContracts.ReferenceBooks.Countries;

/// <summary>
/// The states of one country, with the caption their field takes (for example "State" or "Province");
/// CountryStates.KnownStatesList wraps one such list.
/// </summary>
public abstract class StatesList
{
    public abstract string Caption { get; }

    public abstract State[] States { get; }
}
