namespace Morph.CSContracts.ReferenceBooks.Countries.States;

/// <summary>
/// The ten provinces and three territories of Canada, by name, each with the two-letter code a Canadian
/// postal address writes after the town (the ISO 3166-2:CA code without its country prefix).
/// </summary>
public sealed class CAStatesList : StatesList
{
    private static readonly State[] states = new State[]
    {
        new State("Alberta", "AB"),
        new State("British Columbia", "BC"),
        new State("Manitoba", "MB"),
        new State("New Brunswick", "NB"),
        new State("Newfoundland and Labrador", "NL"),
        new State("Northwest Territories", "NT"),
        new State("Nova Scotia", "NS"),
        new State("Nunavut", "NU"),
        new State("Ontario", "ON"),
        new State("Prince Edward Island", "PE"),
        new State("Quebec", "QC"),
        new State("Saskatchewan", "SK"),
        new State("Yukon", "YT")
    };

    public override string Caption => "Province";

    public override State[] States => states;
}
