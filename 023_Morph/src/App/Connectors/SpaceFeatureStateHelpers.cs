/*
 * Gives SpaceFeatureState union values hashing and equality based on their case and content. Both
 * methods switch on the case tag. The hash mixes a fixed number for each case (2 to 6) with the
 * hash of that case's payload, using the same formula as the other hashers. Equality first
 * requires the same tag and then compares the payloads with the caller's comparer. Tags not listed
 * in the switch hash to their raw _tag and compare equal whenever the tags match.
 */
using System.Collections;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace App.Connectors
{
    internal static class SpaceFeatureStateHelpers
    {
        /// <summary>
        /// Worked trace for Operating: tag = 2 and (2 &lt;&lt; 6) + (2 &gt;&gt; 2) = 128 + 0 = 128,
        /// so the result is -1640531527 + hash(item) + 128. For ConfigurationError, tag 5 gives 320
        /// + 1 = 321, which keeps cases with equal payload hashes apart.
        /// </summary>
        internal static int GetSpaceFeatureHashCode<model>(IEqualityComparer comp, SpaceFeatureState<model> @this, Unit unitVar)
        {
            int tag = 0;
            switch (@this.Tag)
            {
                case SpaceFeatureState<model>.Tags.Operating:
                {
                    var case2 = (SpaceFeatureState<model>.Operating)@this;
                    tag = 2;
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, case2.item)) + ((tag << 6) + (tag >> 2));
                }
                case SpaceFeatureState<model>.Tags.Reloading:
                {
                    var case3 = (SpaceFeatureState<model>.Reloading)@this;
                    tag = 3;
                    // The payload is copied to a local first, but it is hashed exactly as in the
                    // other cases.
                    var item0 = case3.item;
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, item0)) + ((tag << 6) + (tag >> 2));
                }
                case SpaceFeatureState<model>.Tags.NotLicensed:
                {
                    var case4 = (SpaceFeatureState<model>.NotLicensed)@this;
                    tag = 4;
                    // The NotLicensed payload is a string array and is hashed through the comparer
                    // with the array type given explicitly.
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, case4._reason)) + ((tag << 6) + (tag >> 2));
                }
                case SpaceFeatureState<model>.Tags.ConfigurationError:
                {
                    var case5 = (SpaceFeatureState<model>.ConfigurationError)@this;
                    tag = 5;
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, case5.item)) + ((tag << 6) + (tag >> 2));
                }
                case SpaceFeatureState<model>.Tags.FatalLoadError:
                {
                    var case6 = (SpaceFeatureState<model>.FatalLoadError)@this;
                    tag = 6;
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, case6.item)) + ((tag << 6) + (tag >> 2));
                }
                default:
                    // Returns the tag itself, so any two values with the same unlisted tag always
                    // share a hash.
                    return @this._tag;
            }
        }

        internal static bool SpaceFeatureStateEquals<model>(SpaceFeatureState<model> @this, SpaceFeatureState<model> obj, IEqualityComparer comp, Unit unitVar)
        {
            // A null obj or a different tag returns false before any cast, which is why casting
            // obj to this value's case below cannot fail.
            if (obj != null && @this._tag == obj._tag)
            {
                switch (@this.Tag)
                {
                    case SpaceFeatureState<model>.Tags.Operating:
                    {
                        var i = (SpaceFeatureState<model>.Operating)@this;
                        var i_ = (SpaceFeatureState<model>.Operating)obj;
                        // Uses the caller's comparer for the payload. This keeps equality
                        // consistent with GetSpaceFeatureHashCode when both methods receive the
                        // same comparer.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, i.item, i_.item);
                    }
                    case SpaceFeatureState<model>.Tags.Reloading:
                    {
                        var j = (SpaceFeatureState<model>.Reloading)@this;
                        var j_ = (SpaceFeatureState<model>.Reloading)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, j.item, j_.item);
                    }
                    case SpaceFeatureState<model>.Tags.NotLicensed:
                    {
                        var k = (SpaceFeatureState<model>.NotLicensed)@this;
                        var k_ = (SpaceFeatureState<model>.NotLicensed)obj;
                        // F# generic equality compares these arrays element by element rather than
                        // by reference, so two separate arrays with the same strings are equal.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, k._reason, k_._reason);
                    }
                    case SpaceFeatureState<model>.Tags.ConfigurationError:
                    {
                        var x = (SpaceFeatureState<model>.ConfigurationError)@this;
                        var x_ = (SpaceFeatureState<model>.ConfigurationError)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, x.item, x_.item);
                    }
                    case SpaceFeatureState<model>.Tags.FatalLoadError:
                    {
                        var fatalLoadError = (SpaceFeatureState<model>.FatalLoadError)@this;
                        var fatalLoadError_ = (SpaceFeatureState<model>.FatalLoadError)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fatalLoadError.item, fatalLoadError_.item);
                    }
                    default:
                        // Matching unlisted tags count as equal, which fits the hash returning
                        // just _tag for them.
                        return true;
                }
            }
            else{ return false; }
        }

    }
}
