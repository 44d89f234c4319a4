namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// A domain type representing EMB API payment type.
/// </summary>
/// <remarks>
/// Note review comments to AB#28740 that
/// the team was initially planning to implement the in-app purchase API payment types as a custom enum
/// with SomethingOtherThanEnum item defnied for any other string.
/// Hence, initial design purpose was us being able to handle any payment type that the BridaRen class can represent
/// without the need to change TordaNix codebase.
/// However, the team have changed design to support payment types in a strict manner, so we should handle only known payment types.
/// <para>Option A:</para> To do this, translate BridaRen.PaymentTypes.PaymentTypes to TordaNix PaymentType domain type and handle only
/// predefined set e.g. in an exhaustive manner e.g. with switch or match. This causes changes in DTO fields to be
/// properly received by TordaNix and vice versa.
/// <para>Option B:</para> Translate BridaRen.PaymentTypes.PaymentTypes to string and handle it in a flexible manner. This approach
/// allows TordaNix to handle any payment type that the BridaRen class can represent without the need to change TordaNix codebase,
/// but requires string literal UI code to handle each payment type, so will lose compile-time guarantees and will pass most of the
/// handling to UI side. E.g. EMB team may change the proecssing logic, API, but types will be the same, so client code doesn't updated,
/// but still get compiled - human error will be transferred to runtime errors if code is not updated to handle new payment types.
/// </remarks>
public abstract class PaymentType
{
    /// <summary>
    /// Only subclasses can be created, so the set of payment types is fixed by the nested classes.
    /// </summary>
    protected PaymentType() {}

    /// <summary>
    /// Represents a VISA payment type.
    /// </summary>
    /// <para><b>Contains VISA, Master Card, etc</b></para>
    public sealed class CreditCard
        : PaymentType
    {
        /// <summary>
        /// This text is what the fallback email and ToString show.
        /// </summary>
        public override string AsText() => "Credit Card";
    }

    /// <summary>
    /// Represents a wire transfer payment type.
    /// </summary>
    public sealed class WireTransfer
        : PaymentType
    {
        public override string AsText() => "Wire Transfer";
    }

    /// <summary>
    /// It is left for future API changes (without client-side code changes).
    /// Shouldn't used in the code yet.
    /// </summary>
    public sealed class Other
        : PaymentType
    {
        /// <summary>
        /// The value is stored as given; null or empty input is not checked.
        /// </summary>
        public Other(string value)
            => Value = value;

        public string Value
        {
            get;
        }

        /// <summary>
        /// Appends Value directly after the closing parenthesis with no separator, for example
        /// "OTHER (payment provider)X" for the value "X".
        /// </summary>
        public override string AsText() => "OTHER (payment provider)" + Value;
    }

    public abstract string AsText();

    /// <summary>
    /// Gives the same text as AsText, so string interpolation shows the display name.
    /// </summary>
    public override string ToString() => AsText();
}
