/*
 * Hashes a SpaceConversationContext by folding seven of its fields into one int with a
 * shift-and-add mixing step. The static constructor assigns two static values on
 * SpacesConfiguration.
 */
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Converters;

namespace App.Connectors
{
    internal static class SpaceConversationContextHasher
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int ConfigurationVersionMarker;

        internal static int ComputeConversationContextHash(IEqualityComparer comp, SpaceConversationContext @this, Unit unitVar)
        {
            int r = 0;
            // Each step adds a fixed constant, the field's hash and (r << 6) + (r >> 2) of the
            // running value, wrapping on overflow in the default unchecked context. Starting from
            // 0, the first step gives -1640531527 + hash(fnd). Because fields fold from fnd down
            // to fmx, changing their order changes the result.
            r = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fnd)) + ((r << 6) + (r >> 2));
            r = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fnc)) + ((r << 6) + (r >> 2));
            r = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fnb)) + ((r << 6) + (r >> 2));
            // fna and fmx use their own GetHashCode instead of the comparer, and a null value
            // counts as 0.
            r = -1640531527 + ((@this.fna?.GetHashCode() ?? 0) + ((r << 6) + (r >> 2)));
            r = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fmz)) + ((r << 6) + (r >> 2));
            r = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.fmy)) + ((r << 6) + (r >> 2));
            r = -1640531527 + ((@this.fmx?.GetHashCode() ?? 0) + ((r << 6) + (r >> 2)));
            return r;
        }

        /// <summary>
        /// Runs before the first access to this class's members, including
        /// ComputeConversationContextHash.
        /// </summary>
        static SpaceConversationContextHasher()
        {
            SpacesConfiguration.version = 1;
            SpacesConfiguration.fmw = 2;
        }
    }
}
