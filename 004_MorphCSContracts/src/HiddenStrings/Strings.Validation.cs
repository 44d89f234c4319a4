namespace Morph.CSContracts
{
    /// <summary>
    /// Resource strings read as Strings.X... (the formats of the number input checks): each is the marker made from its
    /// key alone ("_" + key); no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public const string XMustBeWithinRangeY = "_XMustBeWithinRangeY";
        public const string XMustContainNonFractional = "_XMustContainNonFractional";
        public const string XMustContainValidNumberText = "_XMustContainValidNumberText";
    }
}
