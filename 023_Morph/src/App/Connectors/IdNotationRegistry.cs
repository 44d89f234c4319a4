/*
 * Holds nineteen IdNotation values, each built by IdNotation.NewIdNotation from a distinct short
 * lowercase string, and shares them as static readonly fields. The static constructor also sets
 * the radix and the lowercase alphabet on Base36. Those two Base36 values are therefore set as a
 * side effect of the first access to any field of this class.
 */
using System.Globalization;
using System.Numerics;
using Morph.Server.FSLogic;

namespace App.Connectors
{
    internal static class IdNotationRegistry
    {
        internal static readonly IdNotation GwtskNotation;

        internal static readonly IdNotation GwspsNotation;

        internal static readonly IdNotation AsenvNotation;

        internal static readonly IdNotation AsptNotation;

        internal static readonly IdNotation EndptNotation;

        internal static readonly IdNotation AstrNotation;

        internal static readonly IdNotation AscNotation;

        internal static readonly IdNotation VerNotation;

        internal static readonly IdNotation UsrNotation;

        internal static readonly IdNotation UsesNotation;

        internal static readonly IdNotation UlgnNotation;

        internal static readonly IdNotation IdpNotation;

        internal static readonly IdNotation UgpNotation;

        internal static readonly IdNotation RlNotation;

        internal static readonly IdNotation RlaNotation;

        internal static readonly IdNotation SyncNotation;

        internal static readonly IdNotation TrghNotation;

        internal static readonly IdNotation TrgeNotation;

        internal static readonly IdNotation OdptNotation;

        /// <summary>
        /// The runtime runs this once, before the first read of any field here. Each field is
        /// assigned exactly once in it, and readonly prevents any later reassignment.
        /// </summary>
        static IdNotationRegistry()
        {
            GwtskNotation = IdNotation.NewIdNotation("gwtsk");
            GwspsNotation = IdNotation.NewIdNotation("gwsps");
            AsenvNotation = IdNotation.NewIdNotation("asenv");
            AsptNotation = IdNotation.NewIdNotation("aspt");
            EndptNotation = IdNotation.NewIdNotation("endpt");
            AstrNotation = IdNotation.NewIdNotation("astr");
            AscNotation = IdNotation.NewIdNotation("asc");
            VerNotation = IdNotation.NewIdNotation("ver");
            UsrNotation = IdNotation.NewIdNotation("usr");
            UsesNotation = IdNotation.NewIdNotation("uses");
            UlgnNotation = IdNotation.NewIdNotation("ulgn");
            IdpNotation = IdNotation.NewIdNotation("idp");
            UgpNotation = IdNotation.NewIdNotation("ugp");
            RlNotation = IdNotation.NewIdNotation("rl");
            RlaNotation = IdNotation.NewIdNotation("rla");
            SyncNotation = IdNotation.NewIdNotation("sync");
            TrghNotation = IdNotation.NewIdNotation("trgh");
            TrgeNotation = IdNotation.NewIdNotation("trge");
            OdptNotation = IdNotation.NewIdNotation("odpt");
            // The radix is 36, which matches the 36 characters of the alphabet on the next line. A
            // digit value d from 0 to 35 corresponds to the character at index d.
            Base36.radix = new BigInteger(36ul);
            // ToLower with the invariant culture gives the same result on every machine, whereas
            // culture-sensitive lowering can map 'I' differently, as in Turkish. The result is
            // "0123456789abcdefghijklmnopqrstuvwxyz", so index 10 is 'a' and index 35 is 'z'.
            Base36.Chars36Lower = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLower(CultureInfo.InvariantCulture);
        }
    }
}
