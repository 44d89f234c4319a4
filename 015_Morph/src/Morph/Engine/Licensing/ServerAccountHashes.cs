/*
 * Defines ServerAccountHashes, a record of three hash strings that identify a server: its domain,
 * its machine name and its server GUID. From lower-cases each value invariantly, then hashes its
 * UTF-16 bytes. So every stored hash ignores letter case, unlike the desktop record, which also
 * keeps exact-case hashes. Equality and ordering compare domain, then machine, then GUID hashes
 * with ordinal string rules. The hash code folds them in the reverse order.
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
    internal static partial class PrivateTypes
    {
        /// <summary>
        /// Sealed record compared by value. The fields are internal and not readonly, but only the
        /// constructor assigns them here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        [Serializable]
        internal sealed class ServerAccountHashes : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<ServerAccountHashes>, IComparable<ServerAccountHashes>
        {
            /// <summary>
            /// Hash of the lower-cased domain name.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string domainHash;

            /// <summary>
            /// Hash of the lower-cased machine name.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string machineHash;

            /// <summary>
            /// Hash of the lower-cased server GUID string.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string serverGUIDHash;

            internal ServerAccountHashes(string domainHash, string machineHash, string serverGUIDHash)
            {
                this.domainHash = domainHash;
                this.machineHash = machineHash;
                this.serverGUIDHash = serverGUIDHash;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string DomainHash
            {
                get
                {
                    return this.domainHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string MachineHash
            {
                get
                {
                    return this.machineHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal string ServerGUIDHash
            {
                get
                {
                    return this.serverGUIDHash;
                }
            }

            /// <summary>
            /// Prints all three hashes with F# "%+A" record formatting.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ServerAccountHashes, string>, Unit, string, string, ServerAccountHashes>("%+A")).Invoke(this);
            }

            /// <summary>
            /// A non-null value is greater than null and two nulls are equal; otherwise the result
            /// comes from CompareFields.
            /// </summary>
            public int CompareTo(ServerAccountHashes obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return this.CompareFields(obj);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for a different type; null compares as
                // less.
                return this.CompareTo((ServerAccountHashes)obj);
            }

            /// <summary>
            /// Same null rules as the typed overload; the ordering comes from CompareFields'
            /// ordinal comparison.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ServerAccountHashes serverAccountHashes = (ServerAccountHashes)obj;
                if (this != null)
                {
                    if ((ServerAccountHashes)obj != null)
                    {
                        return this.CompareFields(serverAccountHashes);
                    }
                    return 1;
                }
                if ((ServerAccountHashes)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The first differing field decides: the domain hash outranks the machine hash, which
            /// outranks the GUID hash. A null string sorts below any non-null one.
            /// </summary>
            private int CompareFields(ServerAccountHashes other)
            {
                int result = string.CompareOrdinal(this.domainHash, other.domainHash);
                if (result != 0)
                {
                    return result;
                }
                result = string.CompareOrdinal(this.machineHash, other.machineHash);
                if (result != 0)
                {
                    return result;
                }
                return string.CompareOrdinal(this.serverGUIDHash, other.serverGUIDHash);
            }

            /// <summary>
            /// Folds serverGUIDHash, then machineHash, then domainHash, treating a null field as 0.
            /// The first step, from num = 0, is -1640531527 + hash(serverGUIDHash).
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                string text = this.serverGUIDHash;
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
                text = this.machineHash;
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
                string text2 = this.domainHash;
                int hashCode3;
                if (text2 != null)
                {
                    hashCode3 = text2.GetHashCode();
                }
                else
                {
                    hashCode3 = 0;
                }
                return -1640531527 + (hashCode3 + ((num << 6) + (num >> 2)));
            }

            public override int GetHashCode()
            {
                // Uses the comparer overload, so this stays consistent with the ordinal field
                // Equals.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Ordinal, case-sensitive comparison of the three hashes, in field order, stopping at
            /// the first mismatch. Null or a non-ServerAccountHashes obj gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    ServerAccountHashes serverAccountHashes = obj as ServerAccountHashes;
                    if (!(serverAccountHashes is null))
                    {
                        if (string.Equals(this.domainHash, serverAccountHashes.domainHash))
                        {
                            if (string.Equals(this.machineHash, serverAccountHashes.machineHash))
                            {
                                return string.Equals(this.serverGUIDHash, serverAccountHashes.serverGUIDHash);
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
            /// No null checks are made: a null DomainName, MachineName or ServerGUID throws
            /// NullReferenceException at ToLowerInvariant. One MurMurHash3 instance hashes all
            /// three inputs. Example: machine names "SRV01" and "srv01" both lower-case to "srv01",
            /// so they produce the same machineHash input bytes.
            /// </summary>
            internal static ServerAccountHashes From(ServerEnvironmentInfo env)
            {
                MurMurHash3 murMurHash = new MurMurHash3();
                string text = env.DomainName.ToLowerInvariant();
                UnicodeEncoding unicode = new UnicodeEncoding();
                string hash = murMurHash.ComputeHash(unicode.GetBytes(text));
                text = env.MachineName.ToLowerInvariant();
                unicode = new UnicodeEncoding();
                string hash2 = murMurHash.ComputeHash(unicode.GetBytes(text));
                text = env.ServerGUID.ToLowerInvariant();
                unicode = new UnicodeEncoding();
                return new ServerAccountHashes(hash, hash2, murMurHash.ComputeHash(unicode.GetBytes(text)));
            }

            /// <summary>
            /// Typed equality with the same ordinal three-field rule as the comparer overload.
            /// </summary>
            public bool Equals(ServerAccountHashes other)
            {
                if (this != null)
                {
                    if (other != null)
                    {
                        if (string.Equals(this.domainHash, other.domainHash))
                        {
                            if (string.Equals(this.machineHash, other.machineHash))
                            {
                                return string.Equals(this.serverGUIDHash, other.serverGUIDHash);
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
                ServerAccountHashes serverAccountHashes = obj as ServerAccountHashes;
                if (!(serverAccountHashes is null))
                {
                    return this.Equals(serverAccountHashes);
                }
                return false;
            }
        }
    }
}
