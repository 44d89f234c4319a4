/*
 * Immutable result of obtaining a consumer space license, holding an assignment id, a token expiry
 * time, a space name and a pack name, all set once by the constructor. Equality, ordering and
 * hashing all work over those four fields, so instances with equal values compare equal, sort
 * together and hash alike. Ordering checks the assignment id, then the expiry, then the space
 * name, then the pack name.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    [Serializable]
    [RequireQualifiedAccess]
    public sealed class ObtainConsumerSpaceLicenseResponse : IEquatable<ObtainConsumerSpaceLicenseResponse>, IStructuralEquatable, IComparable<ObtainConsumerSpaceLicenseResponse>, IComparable, IStructuralComparable
    {
        internal Guid assignmentId;

        public Guid AssignmentId
        {
            get { return this.assignmentId; }
        }

        internal DateTime tokenExpiresAt;

        public DateTime TokenExpiresAt
        {
            get { return this.tokenExpiresAt; }
        }

        internal String spaceName;

        public String SpaceName
        {
            get { return this.spaceName; }
        }

        internal String packName;

        public String PackName
        {
            get { return this.packName; }
        }

        /// <summary>
        /// Stores the arguments as given. Null names are accepted: two nulls count as equal, and a
        /// null name adds 0 to the hash.
        /// </summary>
        public ObtainConsumerSpaceLicenseResponse(Guid assignmentId, DateTime tokenExpiresAt, String spaceName, String packName)
        {
            this.assignmentId = assignmentId;
            this.tokenExpiresAt = tokenExpiresAt;
            this.spaceName = spaceName;
            this.packName = packName;
        }

        public override String ToString()
        {
            // "%+A" prints every field with its name and value, so the text changes whenever
            // fields are added or renamed.
            var format = new PrintfFormat<FSharpFunc<ObtainConsumerSpaceLicenseResponse, String>, Unit, String, String, ObtainConsumerSpaceLicenseResponse>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        public Int32 CompareTo(ObtainConsumerSpaceLicenseResponse obj)
        {
            // Any instance sorts after null.
            if (obj == null)
            {
                return 1;
            }

            Int32 result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, this.assignmentId, obj.assignmentId);
            if (result != 0)
            {
                return result;
            }

            // DateTime.Compare looks at ticks only and ignores Kind, so a UTC value and a local
            // value with the same ticks tie here.
            result = DateTime.Compare(this.tokenExpiresAt, obj.tokenExpiresAt);
            if (result != 0)
            {
                return result;
            }

            // Ordinal comparison matches the ordinal String.Equals used by Equals, so ordering and
            // equality agree.
            result = String.CompareOrdinal(this.spaceName, obj.spaceName);
            if (result != 0)
            {
                return result;
            }

            return String.CompareOrdinal(this.packName, obj.packName);
        }

        public Int32 CompareTo(Object obj)
        {
            // An object of another type makes the cast throw InvalidCastException, while null
            // passes through and yields 1.
            return this.CompareTo((ObtainConsumerSpaceLicenseResponse)obj);
        }

        public Int32 CompareTo(Object obj, IComparer comp)
        {
            ObtainConsumerSpaceLicenseResponse other = (ObtainConsumerSpaceLicenseResponse)obj;
            if (other == null)
            {
                return 1;
            }

            // The supplied comparer is used only for the Guid; the time and the names always use
            // DateTime.Compare and ordinal comparison.
            Int32 result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, this.assignmentId, other.assignmentId);
            if (result != 0)
            {
                return result;
            }

            result = DateTime.Compare(this.tokenExpiresAt, other.tokenExpiresAt);
            if (result != 0)
            {
                return result;
            }

            result = String.CompareOrdinal(this.spaceName, other.spaceName);
            if (result != 0)
            {
                return result;
            }

            return String.CompareOrdinal(this.packName, other.packName);
        }

        public Int32 GetHashCode(IEqualityComparer comp)
        {
            Int32 hash = 0;
            // Folds the fields in reverse of the comparison order, mixing each field's hash with
            // the running value, its shifts and a fixed constant. Starting from 0, this first step
            // reduces to the constant plus the pack name's hash, because both shifts of 0 are 0.
            hash = -1640531527 + ((this.packName != null ? this.packName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((this.spaceName != null ? this.spaceName.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.tokenExpiresAt) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.assignmentId) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override Int32 GetHashCode()
        {
            // Passes F#'s generic equality comparer to the comparer overload, so there is one
            // hashing path.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public Boolean Equals(Object obj, IEqualityComparer comp)
        {
            // Unlike the CompareTo overloads, a value of another type yields false instead of
            // throwing.
            ObtainConsumerSpaceLicenseResponse other = obj as ObtainConsumerSpaceLicenseResponse;
            if (other == null)
            {
                return false;
            }

            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.assignmentId, other.assignmentId)
                && DateTime.Equals(this.tokenExpiresAt, other.tokenExpiresAt)
                && String.Equals(this.spaceName, other.spaceName)
                && String.Equals(this.packName, other.packName);
        }

        public Boolean Equals(ObtainConsumerSpaceLicenseResponse obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Makes the same checks as the comparer overload but calls Guid.Equals directly. Names
            // are compared ordinally, so a difference in letter case makes two instances unequal.
            return this.assignmentId.Equals(obj.assignmentId)
                && DateTime.Equals(this.tokenExpiresAt, obj.tokenExpiresAt)
                && String.Equals(this.spaceName, obj.spaceName)
                && String.Equals(this.packName, obj.packName);
        }

        public override Boolean Equals(Object obj)
        {
            ObtainConsumerSpaceLicenseResponse ob = obj as ObtainConsumerSpaceLicenseResponse;
            // Routes through the typed Equals, so both overloads share one rule.
            return ob == null ? false : this.Equals(ob);
        }
    }
}
