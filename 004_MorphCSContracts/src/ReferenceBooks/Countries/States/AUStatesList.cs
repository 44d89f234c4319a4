namespace Morph.CSContracts.ReferenceBooks.Countries.States;

/// <summary>
/// The six states and two mainland territories of Australia, by name, each with the abbreviation an
/// Australian postal address writes after the town (the ISO 3166-2:AU code without its country prefix; two or three
/// letters).
/// </summary>
public sealed class AUStatesList : StatesList
{
    private static readonly State[] states = new State[]
    {
        new State("Australian Capital Territory", "ACT"),
        new State("New South Wales", "NSW"),
        new State("Northern Territory", "NT"),
        new State("Queensland", "QLD"),
        new State("South Australia", "SA"),
        new State("Tasmania", "TAS"),
        new State("Victoria", "VIC"),
        new State("Western Australia", "WA")
    };

    public override string Caption => "State";

    public override State[] States => states;
}
