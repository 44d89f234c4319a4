namespace Morph.CSContracts.ReferenceBooks.Countries.States;

/// <summary>
/// The 26 counties of Ireland, the county line of an Irish postal address, by name, each with its ISO
/// 3166-2:IE code without the country prefix (one letter for Dublin and Galway, two for the others).
/// </summary>
public sealed class IEStatesList : StatesList
{
    private static readonly State[] states = new State[]
    {
        new State("Carlow", "CW"),
        new State("Cavan", "CN"),
        new State("Clare", "CE"),
        new State("Cork", "CO"),
        new State("Donegal", "DL"),
        new State("Dublin", "D"),
        new State("Galway", "G"),
        new State("Kerry", "KY"),
        new State("Kildare", "KE"),
        new State("Kilkenny", "KK"),
        new State("Laois", "LS"),
        new State("Leitrim", "LM"),
        new State("Limerick", "LK"),
        new State("Longford", "LD"),
        new State("Louth", "LH"),
        new State("Mayo", "MO"),
        new State("Meath", "MH"),
        new State("Monaghan", "MN"),
        new State("Offaly", "OY"),
        new State("Roscommon", "RN"),
        new State("Sligo", "SO"),
        new State("Tipperary", "TA"),
        new State("Waterford", "WD"),
        new State("Westmeath", "WH"),
        new State("Wexford", "WX"),
        new State("Wicklow", "WW")
    };

    public override string Caption => "County";

    public override State[] States => states;
}
