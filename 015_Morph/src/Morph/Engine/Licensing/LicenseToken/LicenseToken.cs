/*
 * Holds the fields of a license token and gives them value semantics through equality, hashing and
 * ordering. The constructor stores each field, and the public properties read them back. Equality
 * and ordering first compare Version, IssuedAt and, on some paths, NotBefore inline, then hand the
 * remaining decision to LicenseTokenComparer. Hashing goes entirely through that comparer. IsValid
 * checks the current UTC time against the NotBefore–Expires window, and ToString renders the token
 * with F# structured printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing.LicenseToken
{
    /// <summary>
    /// Represents materialized morph Licence Token.
    /// </summary>
    [Serializable]
    public sealed class LicenseToken : IEquatable<LicenseToken>, IStructuralEquatable, IComparable<LicenseToken>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// These fields back the read-only properties. Because they are internal, code in the same
        /// assembly can still change them after construction, which would also change the results
        /// of Equals, CompareTo and GetHashCode.
        /// </summary>
        internal int version;
        internal DateTime issuedAt;
        internal DateTime notBefore;
        internal DateTime expires;
        internal long timeshift;
        internal string signatureDomain;
        internal string signatureAccount;
        internal DynamicLicenseType licenseType;
        internal string licenseeName;
        internal string licenseeEmail;
        internal string issuedBy;
        internal DateTime packExpirationDate;

        /// <summary>
        /// The protocol version that was used to issue this token
        /// </summary>
        public int Version => version;

        /// <summary>
        /// DateTime (UTC) when the token was issued
        /// </summary>
        public DateTime IssuedAt => issuedAt;

        /// <summary>
        /// DateTime (UTC) - not valid before.
        /// </summary>
        public DateTime NotBefore => notBefore;

        /// <summary>
        /// DateTime (UTC) - expiration date.
        /// </summary>
        public DateTime Expires => expires;

        /// <summary>
        /// Ticks (Int64) of the timeshift
        /// </summary>
        public long Timeshift => timeshift;

        /// <summary>
        /// Gets domain against which this token was signed.
        /// </summary>
        public string SignatureDomain => signatureDomain;

        /// <summary>
        /// Gets account name against which this token was signed.
        /// </summary>
        public string SignatureAccount => signatureAccount;

        /// <summary>
        /// License type.
        /// </summary>
        public DynamicLicenseType LicenseType => licenseType;

        /// <summary>
        /// Licensee name (of the company).
        /// </summary>
        public string LicenseeName => licenseeName;

        /// <summary>
        /// Contact email.
        /// </summary>
        public string LicenseeEmail => licenseeEmail;

        /// <summary>
        /// The username that issues this license.
        /// </summary>
        public string IssuedBy => issuedBy;

        /// <summary>
        /// Date at which the license package expires.
        /// </summary>
        public DateTime PackExpirationDate => packExpirationDate;

        /// <summary>
        /// Initializes new instance of the <see cref="LicenseToken"/> type.
        /// </summary>
        public LicenseToken( int version, DateTime issuedAt, DateTime notBefore, DateTime expires, long timeshift, string signatureDomain, string signatureAccount, DynamicLicenseType licenseType, string licenseeName, string licenseeEmail, string issuedBy, DateTime packExpirationDate)
        {
            // Each argument is stored exactly as passed, with no validation. Null strings are
            // kept, and the DateTime Kind is not normalised to UTC.
            this.version = version;
            this.issuedAt = issuedAt;
            this.notBefore = notBefore;
            this.expires = expires;
            this.timeshift = timeshift;
            this.signatureDomain = signatureDomain;
            this.signatureAccount = signatureAccount;
            this.licenseType = licenseType;
            this.licenseeName = licenseeName;
            this.licenseeEmail = licenseeEmail;
            this.issuedBy = issuedBy;
            this.packExpirationDate = packExpirationDate;
        }

        public override string ToString()
        {
            // This builds an F# "%A" format typed as a function from LicenseToken to string, then
            // applies it to this instance to get F#'s structured rendering of the object.
            return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<LicenseToken, string>, Unit, string, string, LicenseToken>( "%A" ) )
                .Invoke( this );
        }

        #region overrides 

        /// <summary>
        /// Tokens are ordered by Version, then IssuedAt, then NotBefore, and the first nonzero
        /// result wins. For example, version 2 against version 3 returns a negative value whatever
        /// the dates are. LicenseTokenComparer.CompareTokensExtended is consulted only when all
        /// three keys are equal.
        /// </summary>
        public int CompareTo( LicenseToken obj )
        {
            if ( this != null )
            {
                if ( obj != null )
                {
                    var l1 = this;
                    var l2 = obj;
                    int num = l1.Version.CompareTo( l2.Version );
                    if ( num < 0 ) return num;
                    if ( 0 < num ) return num;

                    int num2 = DateTime.Compare( l1.IssuedAt, l2.IssuedAt );
                    if ( num2 < 0 ) return num2;
                    if ( 0 < num2 ) return num2;

                    int num3 = DateTime.Compare( l1.NotBefore, l2.NotBefore );
                    if ( num3 < 0 ) return num3;
                    if ( 0 < num3 ) return num3;

                    return LicenseTokenComparer.CompareTokensExtended( l1, l2, null );
                }

                // A null argument sorts before any token, so the result is 1.
                return 1;
            }

            // This is reached only when the instance reference is null. Two nulls compare equal,
            // and null sorts before a non-null token.
            return obj != null ? -1 : 0;
        }

        /// <summary>
        /// A null argument casts to null and yields 1 from the typed overload. A non-null object
        /// that is not a LicenseToken throws InvalidCastException at the cast.
        /// </summary>
        public int CompareTo( object obj )
        {
            return this.CompareTo( (LicenseToken)obj );
        }

        /// <summary>
        /// The comp argument is not used here. A negative NotBefore result returns immediately. A
        /// zero or positive result is passed to CompareTokensTail as num3, which then produces the
        /// final value.
        /// </summary>
        public int CompareTo( object obj, IComparer comp )
        {
            var other = (LicenseToken)obj;
            if ( this != null )
            {
                if ( other != null )
                {
                    LicenseToken l1 = this;
                    LicenseToken l2 = other;
                    int num = l1.Version.CompareTo( l2.Version );
                    if ( num < 0 ) return num;
                    if ( 0 < num ) return num;

                    int num2 = DateTime.Compare( l1.IssuedAt, l2.IssuedAt );
                    if ( num2 < 0 ) return num2;
                    if ( 0 < num2 ) return num2;

                    int num3 = DateTime.Compare( l1.NotBefore, l2.NotBefore );
                    if ( num3 < 0 ) return num3;

                    return LicenseTokenComparer.CompareTokensTail( l1, l2, num3, null );
                }

                return 1;
            }

            return other != null ? -1 : 0;
        }

        /// <summary>
        /// The hash is computed entirely by LicenseTokenComparer.TokenHashCode using the supplied
        /// comparer.
        /// </summary>
        public int GetHashCode( IEqualityComparer comp )
        {
            if ( this != null )
            {
                return LicenseTokenComparer.TokenHashCode( comp, this, null );
            }

            return 0;
        }

        public override int GetHashCode()
        {
            // Passing F#'s generic equality comparer makes this overload produce the same hash as
            // the structural overload does when called with that comparer.
            return GetHashCode( LanguagePrimitives.GenericEqualityComparer );
        }

        /// <summary>
        /// Structural equality requires Version, IssuedAt and NotBefore to match before
        /// EqualsTokenFields is called. The comp argument is not passed on to that call.
        /// </summary>
        public bool Equals( LicenseToken obj, IEqualityComparer comp )
        {
            if ( this != null )
            {
                if ( obj != null )
                {
                    LicenseToken l1 = this;
                    LicenseToken l2 = obj;
                    if ( l1.Version == l2.Version )
                    {
                        if ( DateTime.Equals( l1.IssuedAt, l2.IssuedAt ) )
                        {
                            if ( DateTime.Equals( l1.NotBefore, l2.NotBefore ) )
                            {
                                return LicenseTokenComparer.EqualsTokenFields( l1, l2, null );
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// A null argument or an object of another type yields false.
        /// </summary>
        public bool Equals( object obj, IEqualityComparer comp )
        {
            if ( obj is LicenseToken other )
                return this.Equals( other, comp );
            else
                return false;
        }

        /// <summary>
        /// Provides utc timestamp-based validation of the not before and expiration dates.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // The clock is read once, so both bounds are checked against the same instant. Both
            // bounds are inclusive, so a token whose NotBefore equals the current time is valid.
            // DateTime.Compare looks only at Ticks and ignores Kind, so non-UTC dates are compared
            // as if they were UTC.
            var utcNow = DateTime.UtcNow;
            return DateTime.Compare( this.NotBefore, utcNow ) <= 0 && DateTime.Compare( utcNow, this.Expires ) <= 0;
        }

        /// <summary>
        /// Typed equality checks Version and IssuedAt inline. NotBefore is not checked here, and
        /// EqualsTokenAllFields decides the rest.
        /// </summary>
        public bool Equals( LicenseToken obj )
        {
            if ( this != null )
            {
                if ( obj != null )
                {
                    var l1 = this;
                    var l2 = obj;
                    if ( l1.Version == l2.Version )
                    {
                        if ( DateTime.Equals( l1.IssuedAt, l2.IssuedAt ) )
                        {
                            return LicenseTokenComparer.EqualsTokenAllFields( l1, l2, null );
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Any non-LicenseToken argument, including null, returns false. Otherwise the call goes to
        /// the typed Equals above, not the comparer-based overload.
        /// </summary>
        public override bool Equals( object obj )
        {
            if ( obj is LicenseToken other )
                return this.Equals( other );
            else
                return false;
        }

        #endregion
    }
}
