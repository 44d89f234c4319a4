/*
 * Holds the outcome of a license check, either Ok with the license details and enabled features,
 * or Error with a LicenseError. Equality and hashing are structural and tag-first, like the other
 * union types here; no ordering is defined. Two conversions turn it into caller-facing results for
 * a LicenseContext. In a desktop context an Error is softened: ToLicenseResult yields a features
 * value with every flag false, and ToLicenseResultForClients yields a fallback free license that
 * still carries the error.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Engine.Licensing
{
    internal static partial class PrivateTypes
    {
        /// <summary>
        /// Ok and Error must be the only subclasses: Tag reports 0 for anything that is not Error,
        /// and the equality and hashing code casts to Error whenever the value is not Ok.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class LicenseResultInternal : IStructuralEquatable, IEquatable<LicenseResultInternal>
        {
            [DebuggerNonUserCode]
            internal LicenseResultInternal()
            {
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static LicenseResultInternal NewOk(LicenseInfo info, LicenseFeatures features)
            {
                return new LicenseResultInternal.Ok(info, features);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsOk
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is LicenseResultInternal.Ok;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static LicenseResultInternal NewError(LicenseError error)
            {
                return new LicenseResultInternal.Error(error);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool IsError
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is LicenseResultInternal.Error;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;
                    if (this is LicenseResultInternal.Error)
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
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LicenseResultInternal, string>, Unit, string, string, string>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Prints the case and its fields with the same "%+A" formatting the debugger uses.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LicenseResultInternal, string>, Unit, string, string, LicenseResultInternal>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Mixes payload hashes into a tag-based seed. For Ok, features are folded before info,
            /// starting from 0. For Error, the seed is 1, giving -1640531527 + errorHash + 64,
            /// since (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                if (this is LicenseResultInternal.Ok)
                {
                    LicenseResultInternal.Ok ok = (LicenseResultInternal.Ok)this;
                    num = 0;
                    num = -1640531527 + (ok.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (ok.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                else
                {
                    LicenseResultInternal.Error error = (LicenseResultInternal.Error)this;
                    num = 1;
                    num = -1640531527 + (error.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                return num;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer so that this hash is consistent with structural
            /// Equals.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for null, other types or a different case. For Ok, the LicenseInfo
            /// must match before the features are compared.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    LicenseResultInternal licenseResultInternal = obj as LicenseResultInternal;
                    if (licenseResultInternal != null)
                    {
                        if (this.Tag == licenseResultInternal.Tag)
                        {
                            if (this is LicenseResultInternal.Ok)
                            {
                                LicenseResultInternal.Ok thisOk = (LicenseResultInternal.Ok)this;
                                LicenseResultInternal.Ok otherOk = (LicenseResultInternal.Ok)licenseResultInternal;
                                if (thisOk.item1.Equals(otherOk.item1, comp))
                                {
                                    return thisOk.item2.Equals(otherOk.item2, comp);
                                }
                                return false;
                            }
                            LicenseResultInternal.Error error = (LicenseResultInternal.Error)this;
                            LicenseResultInternal.Error error2 = (LicenseResultInternal.Error)licenseResultInternal;
                            return error.item.Equals(error2.item, comp);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Only features reach the result. Ok passes its features and drops the LicenseInfo.
            /// Error passes the LicenseError unless the context is a desktop one, where the error
            /// is discarded. LicenseResult.crf is called with a features value or an error,
            /// depending on the branch.
            /// </summary>
            internal LicenseResult ToLicenseResult(LicenseContext context)
            {
                if (this is LicenseResultInternal.Error)
                {
                    LicenseResultInternal.Error error = (LicenseResultInternal.Error)this;
                    LicenseError licenseError = error.item;
                    if (context.IsDesktopContext)
                    {
                        // Builds LicenseFeatures with all eleven constructor flags false, so a
                        // desktop client that hit an error still gets a features value.
                        return LicenseResult.crf(new LicenseFeatures(false, false, false, false, false, false, false, false, false, false, false));
                    }
                    return LicenseResult.crf(licenseError);
                }
                LicenseResultInternal.Ok ok = (LicenseResultInternal.Ok)this;
                return LicenseResult.crf(ok.item2);
            }

            /// <summary>
            /// Ok becomes NewLicense carrying only the LicenseInfo; its features are not passed on.
            /// Error becomes NewFallbackFreeLicense in a desktop context and NewError otherwise.
            /// The error is kept in both Error branches, unlike ToLicenseResult.
            /// </summary>
            internal LicenseResultForClients ToLicenseResultForClients(LicenseContext context)
            {
                if (this is LicenseResultInternal.Error)
                {
                    LicenseResultInternal.Error error = (LicenseResultInternal.Error)this;
                    LicenseError licenseError = error.item;
                    if (context.IsDesktopContext)
                    {
                        return LicenseResultForClients.NewFallbackFreeLicense(licenseError);
                    }
                    return LicenseResultForClients.NewError(licenseError);
                }
                LicenseResultInternal.Ok ok = (LicenseResultInternal.Ok)this;
                return LicenseResultForClients.NewLicense(ok.item1);
            }

            /// <summary>
            /// Typed structural equality using each payload's default Equals; same tag and null
            /// rules as the comparer overload.
            /// </summary>
            public bool Equals(LicenseResultInternal obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this.Tag == obj.Tag)
                        {
                            if (this is LicenseResultInternal.Ok)
                            {
                                LicenseResultInternal.Ok thisOk = (LicenseResultInternal.Ok)this;
                                LicenseResultInternal.Ok otherOk = (LicenseResultInternal.Ok)obj;
                                return thisOk.item1.Equals(otherOk.item1) && thisOk.item2.Equals(otherOk.item2);
                            }
                            LicenseResultInternal.Error error = (LicenseResultInternal.Error)this;
                            LicenseResultInternal.Error error2 = (LicenseResultInternal.Error)obj;
                            return error.item.Equals(error2.item);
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
                LicenseResultInternal licenseResultInternal = obj as LicenseResultInternal;
                if (licenseResultInternal != null)
                {
                    return this.Equals(licenseResultInternal);
                }
                return false;
            }

            /// <summary>
            /// Debugger proxy for the Error case; it holds the instance and hides the field.
            /// </summary>
            [SpecialName]
            internal sealed class ErrorDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal LicenseResultInternal.Error error;
                [DebuggerNonUserCode]
                public ErrorDebugTypeProxy(LicenseResultInternal.Error error)
                {
                    this.error = error;
                }
            }

            /// <summary>
            /// Debugger proxy for the Ok case, built the same way as the Error proxy.
            /// </summary>
            [SpecialName]
            internal sealed class OkDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal LicenseResultInternal.Ok ok;
                [DebuggerNonUserCode]
                public OkDebugTypeProxy(LicenseResultInternal.Ok ok)
                {
                    this.ok = ok;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(LicenseResultInternal.ErrorDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Error : LicenseResultInternal
            {
                /// <summary>
                /// The failure reason; it is forwarded unchanged by both conversions except in
                /// ToLicenseResult's desktop branch.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly LicenseError item;
                [DebuggerNonUserCode]
                internal Error(LicenseError item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                internal LicenseError Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item;
                    }
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(LicenseResultInternal.OkDebugTypeProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Ok : LicenseResultInternal
            {
                /// <summary>
                /// License details; only ToLicenseResultForClients passes them on.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly LicenseInfo item1;
                /// <summary>
                /// Enabled features; only ToLicenseResult passes them on.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly LicenseFeatures item2;
                [DebuggerNonUserCode]
                internal Ok(LicenseInfo item1, LicenseFeatures item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                internal LicenseInfo Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item1;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                internal LicenseFeatures Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item2;
                    }
                }
            }
        }

    }
}
