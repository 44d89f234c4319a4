namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Tells the UI which offer field to show, the relative text or the absolute date.
/// </summary>
public enum OfferDateKind
{
    //e.g. Half year from now.
    // Verbal offer date description is on GenerateOfferResult.OfferDateText.
    Relative,
    //e.g. August 10,2027
    // Verbal date description is on GenerateOfferResult.OfferDate.
    Absolute,
}
