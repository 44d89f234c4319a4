namespace Morph.CSContracts.ReferenceBooks.Countries.States;

/// <summary>
/// The 50 provinces of Spain and the autonomous cities of Ceuta and Melilla (which a Spanish postal address
/// names as it names a province), by their ISO 3166-2:ES name, each with that code without its country prefix: one
/// letter for A Coruna, Alicante, Barcelona, Cantabria, Huelva, Jaen, Lleida, Madrid, Asturias, Palencia, Tarragona,
/// Valencia and Zaragoza, two for the others.
/// </summary>
public sealed class ESStatesList : StatesList
{
    private static readonly State[] states = new State[]
    {
        new State("A Coru\u00f1a", "C"),
        new State("Albacete", "AB"),
        new State("Alicante / Alacant", "A"),
        new State("Almer\u00eda", "AL"),
        new State("Araba / \u00c1lava", "VI"),
        new State("Asturias", "O"),
        new State("\u00c1vila", "AV"),
        new State("Badajoz", "BA"),
        new State("Barcelona", "B"),
        new State("Bizkaia", "BI"),
        new State("Burgos", "BU"),
        new State("C\u00e1ceres", "CC"),
        new State("C\u00e1diz", "CA"),
        new State("Cantabria", "S"),
        new State("Castell\u00f3n / Castell\u00f3", "CS"),
        new State("Ceuta", "CE"),
        new State("Ciudad Real", "CR"),
        new State("C\u00f3rdoba", "CO"),
        new State("Cuenca", "CU"),
        new State("Gipuzkoa", "SS"),
        new State("Girona", "GI"),
        new State("Granada", "GR"),
        new State("Guadalajara", "GU"),
        new State("Huelva", "H"),
        new State("Huesca", "HU"),
        new State("Illes Balears", "PM"),
        new State("Ja\u00e9n", "J"),
        new State("La Rioja", "LO"),
        new State("Las Palmas", "GC"),
        new State("Le\u00f3n", "LE"),
        new State("Lleida", "L"),
        new State("Lugo", "LU"),
        new State("Madrid", "M"),
        new State("M\u00e1laga", "MA"),
        new State("Melilla", "ML"),
        new State("Murcia", "MU"),
        new State("Navarra", "NA"),
        new State("Ourense", "OR"),
        new State("Palencia", "P"),
        new State("Pontevedra", "PO"),
        new State("Salamanca", "SA"),
        new State("Santa Cruz de Tenerife", "TF"),
        new State("Segovia", "SG"),
        new State("Sevilla", "SE"),
        new State("Soria", "SO"),
        new State("Tarragona", "T"),
        new State("Teruel", "TE"),
        new State("Toledo", "TO"),
        new State("Valencia / Val\u00e8ncia", "V"),
        new State("Valladolid", "VA"),
        new State("Zamora", "ZA"),
        new State("Zaragoza", "Z")
    };

    public override string Caption => "Province";

    public override State[] States => states;
}
