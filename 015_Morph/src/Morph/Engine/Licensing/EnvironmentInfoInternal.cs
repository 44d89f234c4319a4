/*
 * Represents a licensing environment as one of two cases. Desktop holds hashed account and domain
 * names plus an application Version. Server holds hashed domain, machine and server-GUID values.
 * From builds a value from a contract-side EnvironmentInfo, hashing its identifying strings so the
 * raw names are not stored here. Equality, hashing and ordering are structural: they first look at
 * the case tag (Desktop 0, Server 1), then defer to the payload's own Equals, GetHashCode or
 * CompareTo. So two environments built from the same inputs compare equal and hash alike.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Engine.Licensing
{
    internal static partial class PrivateTypes
    {
        /// <summary>
        /// The constructor is internal, and the methods below assume that Desktop and Server are
        /// the only subclasses. Tag treats anything that is not Server as 0, and CompareCases,
        /// GetHashCode and Equals cast to Server whenever the value is not Desktop. A third
        /// subclass would break those casts.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class EnvironmentInfoInternal : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<EnvironmentInfoInternal>, IComparable<EnvironmentInfoInternal>
        {
            [DebuggerNonUserCode]
            internal EnvironmentInfoInternal()
            {
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static EnvironmentInfoInternal NewDesktop(DesktopAccountHashes dsk, Version ver)
            {
                return new EnvironmentInfoInternal.Desktop(dsk, ver);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsDesktop
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is EnvironmentInfoInternal.Desktop;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static EnvironmentInfoInternal NewServer(ServerAccountHashes srv)
            {
                return new EnvironmentInfoInternal.Server(srv);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsServer
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is EnvironmentInfoInternal.Server;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;
                    if (this is EnvironmentInfoInternal.Server)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string, string>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Uses the same "%+A" structured formatting as the debugger display, so the text shows
            /// the case and its nested hash records.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EnvironmentInfoInternal, string>, Unit, string, string, EnvironmentInfoInternal>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Null handling follows the usual ordering rule: a non-null value is greater than
            /// null, and two nulls are equal. Non-null pairs go to CompareCases with F#'s generic
            /// comparer.
            /// </summary>
            public int CompareTo(EnvironmentInfoInternal obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return this.CompareCases(obj, LanguagePrimitives.GenericComparer);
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
                // The cast throws InvalidCastException when obj is another type, while null passes
                // through and compares as less.
                return this.CompareTo((EnvironmentInfoInternal)obj);
            }

            /// <summary>
            /// Same null rules as CompareTo(EnvironmentInfoInternal), but the supplied comparer is
            /// handed down to the payload comparisons.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                EnvironmentInfoInternal environmentInfoInternal = (EnvironmentInfoInternal)obj;
                if (this != null)
                {
                    if (environmentInfoInternal != null)
                    {
                        return this.CompareCases(environmentInfoInternal, comp);
                    }
                    return 1;
                }
                if (environmentInfoInternal != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Orders by tag first, then by payload. Example: Desktop (tag 0) against Server (tag
            /// 1) returns 0 - 1 = -1 without looking at any hashes.
            /// </summary>
            private int CompareCases(EnvironmentInfoInternal other, IComparer comp)
            {
                int thisTag = this.Tag;
                int otherTag = other.Tag;
                if (thisTag != otherTag)
                {
                    return thisTag - otherTag;
                }
                if (this is EnvironmentInfoInternal.Desktop)
                {
                    EnvironmentInfoInternal.Desktop thisDesktop = (EnvironmentInfoInternal.Desktop)this;
                    EnvironmentInfoInternal.Desktop otherDesktop = (EnvironmentInfoInternal.Desktop)other;
                    // For two Desktop values the account hashes decide first; the Version is
                    // consulted only when all four hash strings are equal.
                    int result = thisDesktop.item1.CompareTo(otherDesktop.item1, comp);
                    if (result != 0)
                    {
                        return result;
                    }
                    // Version ordering goes through F#'s generic comparison with the given
                    // comparer, which handles a null Version without throwing.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comp, thisDesktop.item2, otherDesktop.item2);
                }
                // Tags are equal and this is not Desktop, so both sides are Server and the casts
                // succeed.
                EnvironmentInfoInternal.Server thisServer = (EnvironmentInfoInternal.Server)this;
                EnvironmentInfoInternal.Server otherServer = (EnvironmentInfoInternal.Server)other;
                return thisServer.item.CompareTo(otherServer.item, comp);
            }

            /// <summary>
            /// Folds the case tag and payload hashes with a shift-and-add mix, seeded with the tag.
            /// Server example: num = 1, so (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, and the result is
            /// -1640531527 + itemHash + 64.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                if (this is EnvironmentInfoInternal.Desktop)
                {
                    EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)this;
                    num = 0;
                    // With a seed of 0, the first Desktop step reduces to -1640531527 +
                    // versionHash. The account hashes are mixed in second, so swapping the order
                    // would change every Desktop hash code.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comp, desktop.item2) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (desktop.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                else
                {
                    EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                    num = 1;
                    num = -1640531527 + (server.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                return num;
            }

            public sealed override int GetHashCode()
            {
                // Uses F#'s generic equality comparer so that this hash agrees with
                // Equals(EnvironmentInfoInternal).
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for a non-EnvironmentInfoInternal or null obj, or for a different
            /// case. Otherwise it compares payloads with the supplied comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    EnvironmentInfoInternal environmentInfoInternal = obj as EnvironmentInfoInternal;
                    if (environmentInfoInternal != null)
                    {
                        if (this.Tag == environmentInfoInternal.Tag)
                        {
                            if (this is EnvironmentInfoInternal.Desktop)
                            {
                                EnvironmentInfoInternal.Desktop thisDesktop = (EnvironmentInfoInternal.Desktop)this;
                                EnvironmentInfoInternal.Desktop otherDesktop = (EnvironmentInfoInternal.Desktop)environmentInfoInternal;
                                // The && short-circuits, so the Version is compared only when the
                                // account hashes already match.
                                return thisDesktop.item1.Equals(otherDesktop.item1, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comp, thisDesktop.item2, otherDesktop.item2);
                            }
                            EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                            EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)environmentInfoInternal;
                            return server.item.Equals(server2.item, comp);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Any EnvironmentInfo that is not Server is cast to Desktop, so another case would
            /// throw InvalidCastException. The Desktop path passes AccountName and DomainName to
            /// DesktopAccountHashes.From, which throws ArgumentNullException on null. AppVersion is
            /// kept as is rather than hashed.
            /// </summary>
            internal static EnvironmentInfoInternal From(EnvironmentInfo info)
            {
                if (info is EnvironmentInfo.Server)
                {
                    EnvironmentInfo.Server server = (EnvironmentInfo.Server)info;
                    ServerEnvironmentInfo serverInfo = server.Item;
                    return NewServer(ServerAccountHashes.From(serverInfo));
                }
                EnvironmentInfo.Desktop desktop = (EnvironmentInfo.Desktop)info;
                DesktopEnvironmentInfo desktopInfo = desktop.Item;
                return NewDesktop(
                    DesktopAccountHashes.From(desktopInfo.AccountName, desktopInfo.DomainName),
                    desktopInfo.AppVersion);
            }

            /// <summary>
            /// Typed equality with the same tag-then-payload rule as the comparer overload. It uses
            /// the payload's default Equals and F#'s ER equality for Version.
            /// </summary>
            public bool Equals(EnvironmentInfoInternal obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this.Tag == obj.Tag)
                        {
                            if (this is EnvironmentInfoInternal.Desktop)
                            {
                                EnvironmentInfoInternal.Desktop thisDesktop = (EnvironmentInfoInternal.Desktop)this;
                                EnvironmentInfoInternal.Desktop otherDesktop = (EnvironmentInfoInternal.Desktop)obj;
                                return thisDesktop.item1.Equals(otherDesktop.item1) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(thisDesktop.item2, otherDesktop.item2);
                            }
                            EnvironmentInfoInternal.Server server = (EnvironmentInfoInternal.Server)this;
                            EnvironmentInfoInternal.Server server2 = (EnvironmentInfoInternal.Server)obj;
                            return server.item.Equals(server2.item);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Null or a value of another type gives false; otherwise it defers to the typed
            /// Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                EnvironmentInfoInternal environmentInfoInternal = obj as EnvironmentInfoInternal;
                if (environmentInfoInternal != null)
                {
                    return this.Equals(environmentInfoInternal);
                }
                return false;
            }

            /// <summary>
            /// Debugger proxy for the Desktop case; it holds the instance and hides that field from
            /// the variables view.
            /// </summary>
            [SpecialName]
            internal sealed class DesktopDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EnvironmentInfoInternal.Desktop desktop;
                [DebuggerNonUserCode]
                public DesktopDebugTypeProxy(EnvironmentInfoInternal.Desktop desktop)
                {
                    this.desktop = desktop;
                }
            }

            /// <summary>
            /// Debugger proxy for the Server case, built the same way as the Desktop proxy.
            /// </summary>
            [SpecialName]
            internal sealed class ServerDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EnvironmentInfoInternal.Server server;
                [DebuggerNonUserCode]
                public ServerDebugTypeProxy(EnvironmentInfoInternal.Server server)
                {
                    this.server = server;
                }
            }

            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(EnvironmentInfoInternal.DesktopDebugTypeProxy))]
            [SpecialName]
            internal sealed class Desktop : EnvironmentInfoInternal
            {
                /// <summary>
                /// Hashed account and domain names of the desktop user.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly DesktopAccountHashes item1;
                /// <summary>
                /// Application version; it takes part in equality, ordering and hashing, so the
                /// same account on two versions gives two different environments.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Version item2;
                [DebuggerNonUserCode]
                internal Desktop(DesktopAccountHashes item1, Version item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                internal DesktopAccountHashes Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item1;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                internal Version Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item2;
                    }
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(EnvironmentInfoInternal.ServerDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Server : EnvironmentInfoInternal
            {
                /// <summary>
                /// Hashed server identity; the only data this case carries.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly ServerAccountHashes item;
                [DebuggerNonUserCode]
                internal Server(ServerAccountHashes item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                internal ServerAccountHashes Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }
        }
    }
}
