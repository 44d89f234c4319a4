namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// The kind of constant an InPlaceCellConst holds; Nothing (the default) means none is latched yet.
/// </summary>
public enum CellConstFlag : byte
{
    Nothing = 0,
    Decimal,
    Text,
    Error,
    Boolean,
    NA
}
