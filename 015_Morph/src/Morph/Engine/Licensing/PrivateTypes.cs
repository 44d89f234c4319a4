/*
 * Holds the PrivateTypes module's DesktopAccountHashes record: four hash strings built from a
 * desktop account name and domain name. From hashes each name twice, once exactly as given and
 * once after invariant lower-casing. So the second hash of each pair is the same for names that
 * differ only in letter case. Equality and ordering compare the four strings one by one with
 * ordinal rules, in declaration order. The hash code folds the same four strings in reverse order.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Engine.Licensing
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class PrivateTypes
    {
        /// <summary>
        /// Sealed record compared by value. The four fields are internal and not readonly, but the
        /// code here writes them only in the constructor.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        [Serializable]
        internal sealed class DesktopAccountHashes : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<DesktopAccountHashes>, IComparable<DesktopAccountHashes>
        {
            /// <summary>
            /// Hash of the account name exactly as supplied, so the letter case matters.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string accountNameHash;

            /// <summary>
            /// Hash of the account name after ToLowerInvariant.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string accountNameCICHash;

            /// <summary>
            /// Hash of the domain name exactly as supplied.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string domainNameHash;

            /// <summary>
            /// Hash of the domain name after ToLowerInvariant.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string domainNameCICHash;

            internal DesktopAccountHashes(string accountNameHash, string accountNameCICHash, string domainNameHash, string domainNameCICHash)
            {
                this.accountNameHash = accountNameHash;
                this.accountNameCICHash = accountNameCICHash;
                this.domainNameHash = domainNameHash;
                this.domainNameCICHash = domainNameCICHash;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string AccountNameHash
            {
                get
                {
                    return this.accountNameHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string AccountNameCICHash
            {
                get
                {
                    return this.accountNameCICHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal string DomainNameHash
            {
                get
                {
                    return this.domainNameHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal string DomainNameCICHash
            {
                get
                {
                    return this.domainNameCICHash;
                }
            }

            /// <summary>
            /// Prints the record with F# "%+A" formatting, which shows all four hash fields by
            /// name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DesktopAccountHashes, string>, Unit, string, string, DesktopAccountHashes>("%+A")).Invoke(this);
            }

            /// <summary>
            /// A non-null value sorts after null and two nulls compare equal; otherwise the result
            /// comes from CompareFields.
            /// </summary>
            public int CompareTo(DesktopAccountHashes other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        return this.CompareFields(other);
                    }
                    return 1;
                }
                if (other != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for other types; null is treated as less
                // than any instance.
                return this.CompareTo((DesktopAccountHashes)obj);
            }

            /// <summary>
            /// Same null rules as the typed CompareTo; the ordering itself comes from
            /// CompareFields' ordinal comparison.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                DesktopAccountHashes desktopAccountHashes = (DesktopAccountHashes)obj;
                if (this != null)
                {
                    if ((DesktopAccountHashes)obj != null)
                    {
                        return this.CompareFields(desktopAccountHashes);
                    }
                    return 1;
                }
                if ((DesktopAccountHashes)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Lexicographic by field, with ordinal character codes. The first difference decides:
            /// if accountNameHash differs, the other three fields are never read. CompareOrdinal
            /// ranks a null string below any non-null one.
            /// </summary>
            private int CompareFields(DesktopAccountHashes other)
            {
                int result = string.CompareOrdinal(this.accountNameHash, other.accountNameHash);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(this.accountNameCICHash, other.accountNameCICHash);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(this.domainNameHash, other.domainNameHash);
                if (result != 0)
                {
                    return result;
                }
                return string.CompareOrdinal(this.domainNameCICHash, other.domainNameCICHash);
            }

            /// <summary>
            /// A null field contributes 0. Fields are folded from domainNameCICHash back to
            /// accountNameHash with num = -1640531527 + h + ((num &lt;&lt; 6) + (num &gt;&gt; 2)).
            /// Example: with num = 0, the first step is -1640531527 + hash(domainNameCICHash).
            /// Changing the fold order changes every hash code.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                string text = this.domainNameCICHash;
                int hashCode;
                if (text != null)
                {
                    hashCode = text.GetHashCode();
                }
                else
                {
                    hashCode = 0;
                }
                num = -1640531527 + (hashCode + ((num << 6) + (num >> 2)));
                text = this.domainNameHash;
                int hashCode2;
                if (text != null)
                {
                    hashCode2 = text.GetHashCode();
                }
                else
                {
                    hashCode2 = 0;
                }
                num = -1640531527 + (hashCode2 + ((num << 6) + (num >> 2)));
                text = this.accountNameCICHash;
                int hashCode3;
                if (text != null)
                {
                    hashCode3 = text.GetHashCode();
                }
                else
                {
                    hashCode3 = 0;
                }
                num = -1640531527 + (hashCode3 + ((num << 6) + (num >> 2)));
                string text2 = this.accountNameHash;
                int hashCode4;
                if (text2 != null)
                {
                    hashCode4 = text2.GetHashCode();
                }
                else
                {
                    hashCode4 = 0;
                }
                return -1640531527 + (hashCode4 + ((num << 6) + (num >> 2)));
            }

            public override int GetHashCode()
            {
                // Uses the comparer overload, so this agrees with Equals, which uses string.Equals
                // on the same four fields.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// string.Equals is ordinal and case-sensitive, and two null fields count as equal. The
            /// chain stops at the first field that differs.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    DesktopAccountHashes desktopAccountHashes = obj as DesktopAccountHashes;
                    if (!(desktopAccountHashes is null))
                    {
                        if (string.Equals(this.accountNameHash, desktopAccountHashes.accountNameHash))
                        {
                            if (string.Equals(this.accountNameCICHash, desktopAccountHashes.accountNameCICHash))
                            {
                                if (string.Equals(this.domainNameHash, desktopAccountHashes.domainNameHash))
                                {
                                    return string.Equals(this.domainNameCICHash, desktopAccountHashes.domainNameCICHash);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Unpacks the contract's desktop info and defers to the string overload.
            /// </summary>
            internal static DesktopAccountHashes From(DesktopEnvironmentInfo dsk)
            {
                return DesktopAccountHashes.From(dsk.AccountName, dsk.DomainName);
            }

            /// <summary>
            /// Both names must be non-null; the check runs before any hashing, so no partial work
            /// is done. One MurMurHash3 instance is reused for all four hashes. Each input is
            /// encoded with UnicodeEncoding, which gives UTF-16 little-endian bytes without a
            /// byte-order mark. Example: "Alice" and "alice" encode to different bytes for
            /// accountNameHash but to identical bytes for accountNameCICHash.
            /// </summary>
            internal static DesktopAccountHashes From(string accountName, string domainName)
            {
                if (accountName == null)
                {
                    throw new ArgumentNullException("accountName");
                }
                if (domainName == null)
                {
                    throw new ArgumentNullException("domainName");
                }
                MurMurHash3 murMurHash = new MurMurHash3();
                UnicodeEncoding unicode = new UnicodeEncoding();
                string hash = murMurHash.ComputeHash(unicode.GetBytes(accountName));
                // ToLowerInvariant makes the lower-casing independent of the current culture, so
                // every machine produces the same bytes for the same name.
                string text = accountName.ToLowerInvariant();
                unicode = new UnicodeEncoding();
                string hash2 = murMurHash.ComputeHash(unicode.GetBytes(text));
                unicode = new UnicodeEncoding();
                string hash3 = murMurHash.ComputeHash(unicode.GetBytes(domainName));
                text = domainName.ToLowerInvariant();
                unicode = new UnicodeEncoding();
                return new DesktopAccountHashes(hash, hash2, hash3, murMurHash.ComputeHash(unicode.GetBytes(text)));
            }

            /// <summary>
            /// Same ordinal, field-by-field, short-circuiting rule as the comparer overload.
            /// </summary>
            public bool Equals(DesktopAccountHashes other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (string.Equals(this.accountNameHash, other.accountNameHash))
                        {
                            if (string.Equals(this.accountNameCICHash, other.accountNameCICHash))
                            {
                                if (string.Equals(this.domainNameHash, other.domainNameHash))
                                {
                                    return string.Equals(this.domainNameCICHash, other.domainNameCICHash);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(other != null);
            }

            /// <summary>
            /// Null or a value of another type gives false; otherwise it defers to the typed
            /// Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                DesktopAccountHashes desktopAccountHashes = obj as DesktopAccountHashes;
                if (!(desktopAccountHashes is null))
                {
                    return this.Equals(desktopAccountHashes);
                }
                return false;
            }
        }
    }
}
