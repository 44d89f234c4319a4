/*
 * Models the outcome of a licence check as a two-case union, a valid licence or an error, and
 * derives from it the result shapes handed to engine code, clients and servers. Which shape a
 * caller gets depends on the LicenseContext, so a desktop failure can come back as a free or empty
 * licence while a server failure stays an error. ServerAccountHashes turns a server's domain name,
 * machine name and server GUID into three hash strings. Both types carry structural equality and
 * hashing over all their fields, and ServerAccountHashes is also ordered field by field.
 */
namespace Morph.Engine.Licensing.Types
{
    /// <summary>
    /// Abstract base of the union. A value is either LicenseInternal, holding a LicenseInfo and the
    /// matching LicenseFeatures, or Error, holding a LicenseError. Code tells the two apart with
    /// the Is properties, Tag, or type tests on the nested classes.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal abstract class LicenseResultInternal : global::System.IEquatable<global::Morph.Engine.Licensing.Types.LicenseResultInternal>, global::System.Collections.IStructuralEquatable
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal LicenseResultInternal()
        {
        }
        /// <summary>
        /// Builds the successful case from the licence info and its features. Both are stored
        /// unchanged in item1 and item2.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        internal static global::Morph.Engine.Licensing.Types.LicenseResultInternal NewLicenseInternal(global::Morph.Engine.Licensing.Types.LicenseInfo info, global::Morph.Engine.Licensing.Types.LicenseFeatures features)
        {
            return new global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal(info, features);
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal bool IsLicenseInternal
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal; }
        }
        /// <summary>
        /// Builds the failure case around a single LicenseError, stored in item.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        internal static global::Morph.Engine.Licensing.Types.LicenseResultInternal NewError(global::Morph.Engine.Licensing.Types.LicenseError error)
        {
            return new global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error(error);
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal bool IsError
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error; }
        }
        /// <summary>
        /// Case number used by hashing and equality: 1 for Error and 0 for every other instance, so
        /// LicenseInternal gets 0.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal int Tag
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                int tag;
                if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                {
                    tag = 1;
                }
                else
                {
                    tag = 0;
                }
                return tag;
            }
        }
        /// <summary>
        /// Text the debugger shows for this value, through the DebuggerDisplay attribute on the
        /// class and on both cases. It is made with F# printf-style formatting of the whole value.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal global::System.Object __DebugDisplay()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultInternal, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultInternal, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
        }
        /// <summary>
        /// Formats the whole union value with F# printf-style formatting.
        /// ServerAccountHashes.ToString builds its format from the same argument.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultInternal, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultInternal, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.Licensing.Types.LicenseResultInternal>(fp.cja(-1604462969))).Invoke(this);
        }
        /// <summary>
        /// Structural hash. Each field is folded into a running value with hash = -1640531527 +
        /// (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). The fields are hashed through comp,
        /// so a comparer passed in reaches the nested LicenseInfo, LicenseFeatures and LicenseError
        /// hashes.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                var licenseInternal = this as global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal;
                if (licenseInternal != null)
                {
                    // The LicenseInternal case starts from its tag 0 and folds item2 before item1.
                    // After the first step hash is -1640531527 + item2's hash, because both shifts
                    // of 0 are 0.
                    hash = 0;
                    hash = -1640531527 + (licenseInternal.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (licenseInternal.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                var error = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                // The Error case starts from its tag 1. In the first step (1 << 6) + (1 >> 2) is
                // 64 + 0, so the result is -1640531527 + item's hash + 64. The different starting
                // value keeps an Error from hashing like a LicenseInternal with the same field
                // hash.
                hash = 1;
                hash = -1640531527 + (error.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            return 0;
        }
        /// <summary>
        /// Hashes with F#'s generic equality comparer, so it agrees with Equals(object,
        /// IEqualityComparer) called with that comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Structural equality against any object. A non-LicenseResultInternal argument gives
        /// false. Otherwise the tags must match before either side is cast to a case, so a
        /// LicenseInternal compared with an Error returns false and never reaches a failing cast.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                var other = obj as global::Morph.Engine.Licensing.Types.LicenseResultInternal;
                if (other != null)
                {
                    int thisTag;
                    if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                    {
                        thisTag = 1;
                    }
                    else
                    {
                        thisTag = 0;
                    }

                    int otherTag;
                    if (other is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                    {
                        otherTag = 1;
                    }
                    else
                    {
                        otherTag = 0;
                    }

                    // With equal tags both sides are the same case. LicenseInternal compares item1
                    // and then item2, stopping at the first mismatch. Error compares only item.
                    // Every nested comparison gets comp passed through.
                    if (thisTag == otherTag)
                    {
                        if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)
                        {
                            var thisLicense = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)this;
                            var otherLicense = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)other;
                            global::Morph.Engine.Licensing.Types.LicenseInfo thisInfo = thisLicense.item1;
                            global::Morph.Engine.Licensing.Types.LicenseInfo otherInfo = otherLicense.item1;
                            if (thisInfo.Equals(otherInfo, comp))
                            {
                                global::Morph.Engine.Licensing.Types.LicenseFeatures thisFeatures = thisLicense.item2;
                                global::Morph.Engine.Licensing.Types.LicenseFeatures otherFeatures = otherLicense.item2;
                                return thisFeatures.Equals(otherFeatures, comp);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            var thisError = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                            var otherError = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)other;
                            global::Morph.Engine.Licensing.Types.LicenseError thisItem = thisError.item;
                            global::Morph.Engine.Licensing.Types.LicenseError otherItem = otherError.item;
                            return thisItem.Equals(otherItem, comp);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return !(obj != null);
        }
        /// <summary>
        /// Reduces the union to a LicenseResult for engine code. A valid licence keeps only its
        /// features (item2) and drops the info. An error becomes an error result, except in a
        /// desktop context.
        /// </summary>
        internal LicenseResult ToLicenseResult(global::Morph.FSContracts.LicensingTypes.LicenseContext context)
        {
            if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
            {
                var errorCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                LicenseError error = errorCase.item;
                if (context.IsDesktopContext)
                {
                    // On desktop an error is not passed on. The caller gets a LicenseFeatures with
                    // all seven flags false and null as the last argument, and the LicenseError is
                    // discarded.
                    return LicenseResult.NewLicenseFeatures(new global::Morph.Engine.Licensing.Types.LicenseFeatures(false, false, false, false, false, false, false, null));
                }
                else
                {
                    return LicenseResult.NewError(error);
                }
            }
            else
            {
                var licenseCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)this;
                return LicenseResult.NewLicenseFeatures(licenseCase.item2);
            }
        }
        /// <summary>
        /// Reduces the union to the client-facing result. A valid licence gives NewLicense with the
        /// info (item1) only. An error gives NewError outside a desktop context.
        /// </summary>
        internal LicenseResultForClients ToLicenseResultForClients(global::Morph.FSContracts.LicensingTypes.LicenseContext context)
        {
            if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
            {
                var errorCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                LicenseError error = errorCase.item;
                if (context.IsDesktopContext)
                {
                    // On desktop the error becomes a fallback free licence, and the original
                    // LicenseError still travels with it so clients can see why.
                    return LicenseResultForClients.NewFallbackFreeLicense(error);
                }
                else
                {
                    return LicenseResultForClients.NewError(error);
                }
            }
            else
            {
                var licenseCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)this;
                return LicenseResultForClients.NewLicense(licenseCase.item1);
            }
        }
        /// <summary>
        /// Builds the server-facing result, and only in a server context. In any other context,
        /// including a valid licence, the result is an internal-error result, so a caller must
        /// check the context before relying on a licence here.
        /// </summary>
        internal LicenseResultForServer ToLicenseResultForServer(global::Morph.FSContracts.LicensingTypes.LicenseContext context)
        {
            if (context.IsServerContext)
            {
                if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                {
                    var errorCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                    return LicenseResultForServer.NewError(errorCase.item);
                }
                else
                {
                    var licenseCase = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)this;
                    global::Morph.Engine.Licensing.Types.LicenseInfo info = licenseCase.item1;
                    // The server licence is built from info.dmx and info.dmy.dnf.Value. Reading
                    // .Value presumes dnf holds a value for every licence that reaches this path.
                    return LicenseResultForServer.NewLicense(info.dmx, info.dmy.dnf.Value);
                }
            }
            else
            {
                // Outside a server context the result wraps a new Exception with a fixed message
                // in LicenseError.NewLicenseInternalError, so the caller sees an ordinary error
                // result rather than a thrown exception.
                return LicenseResultForServer.NewError(LicenseError.NewLicenseInternalError(new global::System.Exception(fp.cja(-1604473933))));
            }
        }
        /// <summary>
        /// Typed equality with the same order of checks as the comparer overload: a null argument
        /// gives false, then the tags, then the fields. The fields here use their own Equals
        /// without a comparer.
        /// </summary>
        public bool Equals(global::Morph.Engine.Licensing.Types.LicenseResultInternal obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int thisTag;
                    if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                    {
                        thisTag = 1;
                    }
                    else
                    {
                        thisTag = 0;
                    }

                    int otherTag;
                    if (obj is global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)
                    {
                        otherTag = 1;
                    }
                    else
                    {
                        otherTag = 0;
                    }

                    if (thisTag == otherTag)
                    {
                        if (this is global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)
                        {
                            var thisLicense = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)this;
                            var otherLicense = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal)obj;
                            if (thisLicense.item1.Equals(otherLicense.item1))
                            {
                                return thisLicense.item2.Equals(otherLicense.item2);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            var thisError = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)this;
                            var otherError = (global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error)obj;
                            return thisError.item.Equals(otherError.item);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return !(obj != null);
        }
        /// <summary>
        /// Object equality. It forwards to the typed Equals when obj is a LicenseResultInternal and
        /// returns false for null or any other type.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as global::Morph.Engine.Licensing.Types.LicenseResultInternal;
            if (other != null)
            {
                return Equals(other);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Failure case. It holds the LicenseError given to NewError, exposed as Item, and is
        /// displayed in the debugger through ErrorDebugTypeProxy.
        /// </summary>
        [global::System.Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Licensing.Types.LicenseResultInternal.ErrorDebugTypeProxy))]
        internal sealed class Error : global::Morph.Engine.Licensing.Types.LicenseResultInternal
        {
            /// <summary>
            /// Read-only after construction. Equality, hashing and the conversion methods all read
            /// this field directly instead of the Item property.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.Engine.Licensing.Types.LicenseError item;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Error(global::Morph.Engine.Licensing.Types.LicenseError error)
            {
                item = error;
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal global::Morph.Engine.Licensing.Types.LicenseError Item
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Success case. item1 is the LicenseInfo and item2 the LicenseFeatures, exposed as Item1
        /// and Item2. The conversion methods choose between them: ToLicenseResult keeps item2,
        /// while the client and server conversions read item1.
        /// </summary>
        [global::System.Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternalDebugTypeProxy))]
        internal sealed class LicenseInternal : global::Morph.Engine.Licensing.Types.LicenseResultInternal
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.Engine.Licensing.Types.LicenseInfo item1;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.Engine.Licensing.Types.LicenseFeatures item2;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal LicenseInternal(global::Morph.Engine.Licensing.Types.LicenseInfo info, global::Morph.Engine.Licensing.Types.LicenseFeatures features)
            {
                item1 = info;
                item2 = features;
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal global::Morph.Engine.Licensing.Types.LicenseInfo Item1
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return item1; }
            }
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
            internal global::Morph.Engine.Licensing.Types.LicenseFeatures Item2
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return item2; }
            }
        }
        /// <summary>
        /// Debugger view of an Error. It only keeps a reference to the case it was built from.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class ErrorDebugTypeProxy
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error error;
            [global::System.Diagnostics.DebuggerNonUserCode]
            public ErrorDebugTypeProxy(global::Morph.Engine.Licensing.Types.LicenseResultInternal.Error value)
            {
                error = value;
            }
        }
        /// <summary>
        /// Debugger view of a LicenseInternal. It keeps a reference to the case it was built from.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class LicenseInternalDebugTypeProxy
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal licenseInternal;
            [global::System.Diagnostics.DebuggerNonUserCode]
            public LicenseInternalDebugTypeProxy(global::Morph.Engine.Licensing.Types.LicenseResultInternal.LicenseInternal value)
            {
                licenseInternal = value;
            }
        }
    }
    /// <summary>
    /// Record of three hash strings identifying a server installation: domain, machine and server
    /// GUID. Values are built by Create from plain names, or by the constructor from hashes already
    /// computed. Equality, hashing and ordering all use the three strings.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    [global::System.Serializable]
    internal sealed class ServerAccountHashes : global::System.IEquatable<global::Morph.Engine.Licensing.Types.ServerAccountHashes>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Engine.Licensing.Types.ServerAccountHashes>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Holds a hash of the domain name as produced by Create, not the name itself. The same
        /// holds for the other two fields.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string domainHash;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string machineHash;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string serverGuidHash;
        /// <summary>
        /// Stores the three strings as given, without hashing them, so callers pass already-hashed
        /// values. Create is the path that does the hashing.
        /// </summary>
        internal ServerAccountHashes(string domain, string machine, string serverGuid)
        {
            domainHash = domain;
            machineHash = machine;
            serverGuidHash = serverGuid;
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        internal string DomainHash
        {
            get { return domainHash; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        internal string MachineHash
        {
            get { return machineHash; }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        internal string ServerGuidHash
        {
            get { return serverGuidHash; }
        }
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.ServerAccountHashes, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.ServerAccountHashes, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.Licensing.Types.ServerAccountHashes>(fp.cja(-1604462969))).Invoke(this);
        }
        /// <summary>
        /// Orders records by domainHash, then machineHash, then serverGuidHash, each with
        /// String.CompareOrdinal, so culture plays no part. For example, equal domain hashes and
        /// machine hashes "a" versus "b" return a negative value without looking at the GUID hash.
        /// A null argument ranks below any instance, so the result is 1.
        /// </summary>
        public int CompareTo(global::Morph.Engine.Licensing.Types.ServerAccountHashes obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int domainComparison = global::System.String.CompareOrdinal(domainHash, obj.domainHash);
                    if (domainComparison < 0)
                    {
                        return domainComparison;
                    }
                    else
                    {
                        // Reached only when domainComparison is not negative. Here the value <= 0
                        // means exactly 0, so equal domains fall through to the machine comparison
                        // and a positive value is returned at once.
                        if (domainComparison <= 0)
                        {
                            int machineComparison = global::System.String.CompareOrdinal(machineHash, obj.machineHash);
                            if (machineComparison < 0)
                            {
                                return machineComparison;
                            }
                            else
                            {
                                if (machineComparison <= 0)
                                {
                                    int serverGuidComparison = global::System.String.CompareOrdinal(serverGuidHash, obj.serverGuidHash);
                                    return serverGuidComparison;
                                }
                                else
                                {
                                    return machineComparison;
                                }
                            }
                        }
                        else
                        {
                            return domainComparison;
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Non-generic ordering. It casts obj directly, so an argument of another type raises
        /// InvalidCastException, while null reaches the typed overload and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((global::Morph.Engine.Licensing.Types.ServerAccountHashes)obj);
        }
        /// <summary>
        /// Structural ordering with the same domain, machine, GUID sequence and ordinal comparisons
        /// as the typed CompareTo. The casts and null handling match the non-generic overload.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            var other = (global::Morph.Engine.Licensing.Types.ServerAccountHashes)obj;
            if (this != null)
            {
                if ((global::Morph.Engine.Licensing.Types.ServerAccountHashes)obj != null)
                {
                    global::System.String otherDomainHash = other.domainHash;
                    int domainComparison = global::System.String.CompareOrdinal(domainHash, otherDomainHash);
                    if (domainComparison < 0)
                    {
                        return domainComparison;
                    }
                    else
                    {
                        if (domainComparison <= 0)
                        {
                            global::System.String otherMachineHash = other.machineHash;
                            int machineComparison = global::System.String.CompareOrdinal(machineHash, otherMachineHash);
                            if (machineComparison < 0)
                            {
                                return machineComparison;
                            }
                            else
                            {
                                if (machineComparison <= 0)
                                {
                                    global::System.String otherServerGuidHash = other.serverGuidHash;
                                    int serverGuidComparison = global::System.String.CompareOrdinal(serverGuidHash, otherServerGuidHash);
                                    return serverGuidComparison;
                                }
                                else
                                {
                                    return machineComparison;
                                }
                            }
                        }
                        else
                        {
                            return domainComparison;
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if ((global::Morph.Engine.Licensing.Types.ServerAccountHashes)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Hash over all three strings, folded with the same formula as the union above. The order
        /// is serverGuidHash, then machineHash, then domainHash, starting from 0. Each string uses
        /// its own GetHashCode.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                int serverGuidSeed = -1640531527;
                string value = serverGuidHash;
                int serverGuidCode;
                // A null field contributes 0 instead of throwing, so a record built with null
                // hashes can still be hashed.
                if (value != null)
                {
                    serverGuidCode = value.GetHashCode();
                }
                else
                {
                    serverGuidCode = 0;
                }

                // Starting from 0, the first step gives -1640531527 + serverGuidCode. Each later
                // field is added to that running value after its shifts.
                hash = serverGuidSeed + (serverGuidCode + ((hash << 6) + (hash >> 2)));
                int machineSeed = -1640531527;
                value = machineHash;
                int machineCode;
                if (value != null)
                {
                    machineCode = value.GetHashCode();
                }
                else
                {
                    machineCode = 0;
                }

                hash = machineSeed + (machineCode + ((hash << 6) + (hash >> 2)));
                int domainSeed = -1640531527;
                value = domainHash;
                int domainCode;
                if (value != null)
                {
                    domainCode = value.GetHashCode();
                }
                else
                {
                    domainCode = 0;
                }

                hash = domainSeed + (domainCode + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            return 0;
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Structural equality: true only when obj is a ServerAccountHashes and all three strings
        /// are equal by String.Equals, which is ordinal and treats two nulls as equal. This keeps
        /// it consistent with the ordinal ordering.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                var other = obj as global::Morph.Engine.Licensing.Types.ServerAccountHashes;
                if (other != null)
                {
                    if (global::System.String.Equals(domainHash, other.domainHash))
                    {
                        if (global::System.String.Equals(machineHash, other.machineHash))
                        {
                            return global::System.String.Equals(serverGuidHash, other.serverGuidHash);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return !(obj != null);
        }
        /// <summary>
        /// Hashes each of the three inputs with one MurMurHash3 instance. Each input is lowercased
        /// with ToLowerInvariant and then encoded as UTF-16 bytes by UnicodeEncoding. All three
        /// arguments must be non-null, because ToLowerInvariant is called on each.
        /// </summary>
        internal static global::Morph.Engine.Licensing.Types.ServerAccountHashes Create(string domainName, string machineName, string serverGuid)
        {
            var hasher = new global::Morph.DataServices.MurMurHash3();
            // Lowercasing first makes the hash case-insensitive. For example, "CORP" and "corp"
            // give the same domainHash, and so produce records that compare equal.
            string text = domainName.ToLowerInvariant();
            global::System.Text.UnicodeEncoding encoding = new global::System.Text.UnicodeEncoding();
            // A new UnicodeEncoding is made for each input, and each is used the same way. The
            // same text therefore always gives the same bytes, so the hash is repeatable across
            // calls.
            string domain = hasher.ComputeHash(((global::System.Text.Encoding)encoding).GetBytes(text));
            text = machineName.ToLowerInvariant();
            encoding = new global::System.Text.UnicodeEncoding();
            string machine = hasher.ComputeHash(((global::System.Text.Encoding)encoding).GetBytes(text));
            text = serverGuid.ToLowerInvariant();
            encoding = new global::System.Text.UnicodeEncoding();
            return new global::Morph.Engine.Licensing.Types.ServerAccountHashes(domain, machine, hasher.ComputeHash(((global::System.Text.Encoding)encoding).GetBytes(text)));
        }
        /// <summary>
        /// Convenience overload that takes the domain name, machine name and server GUID from a
        /// ServerEnvironmentInfo. It passes them to Create in that order.
        /// </summary>
        internal static global::Morph.Engine.Licensing.Types.ServerAccountHashes Create(global::Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo environment)
        {
            return Create(environment.DomainName, environment.MachineName, environment.ServerGUID);
        }
        /// <summary>
        /// Typed equality. It returns false for a null argument and otherwise compares domain,
        /// machine and GUID hashes in that order, stopping at the first difference.
        /// </summary>
        public bool Equals(global::Morph.Engine.Licensing.Types.ServerAccountHashes obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (global::System.String.Equals(domainHash, obj.domainHash))
                    {
                        if (global::System.String.Equals(machineHash, obj.machineHash))
                        {
                            return global::System.String.Equals(serverGuidHash, obj.serverGuidHash);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return !(obj != null);
        }
        /// <summary>
        /// Object equality. It forwards to the typed Equals when obj is a ServerAccountHashes and
        /// returns false for null or any other type.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as global::Morph.Engine.Licensing.Types.ServerAccountHashes;
            if (other != null)
            {
                return Equals(other);
            }
            else
            {
                return false;
            }
        }
    }
}
