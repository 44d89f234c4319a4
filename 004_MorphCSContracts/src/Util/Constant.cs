namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Shared constant strings: the line-break characters.
    /// </summary>
    public static partial class Constant
    {
        public const string CrLf = "\r\n";
        public const string Cr = "\r";
        public const string Lf = "\n";
        /// <summary>Vertical tab.</summary>
        public const string Vt = "\u000B";
        /// <summary>Form feed.</summary>
        public const string Ff = "\u000C";
    }
}
