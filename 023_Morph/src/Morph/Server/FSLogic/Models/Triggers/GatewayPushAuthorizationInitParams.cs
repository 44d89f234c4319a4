/*
 * A closed three-case value type describes how a gateway push authorization is started: a Dropbox
 * case with no data, and two SharePoint cases that each carry a site URL. Callers build values
 * through the DropboxInit property or the NewSharePointInit and NewSharePointListInit factories,
 * and test the case with the Is properties or Tag. Equality, hashing and ordering all follow one
 * scheme: first compare the case number (0 Dropbox, 1 SharePointInit, 2 SharePointListInit), then
 * compare the stored site URL ordinally. ToString and the debugger display use F# structured
 * printf formatting, and the nested debug view classes show only siteUrl in the debugger.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

#nullable enable
namespace Morph.Server.FSLogic.Models.Triggers {

/// <summary>
/// Abstract base of the three cases. Every case is a nested subclass and the base constructor is
/// internal, so Tag and the comparison methods only need to recognise these three runtime types.
/// </summary>
[Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
public abstract class GatewayPushAuthorizationInitParams : global::System.IEquatable<GatewayPushAuthorizationInitParams>, global::System.Collections.IStructuralEquatable, global::System.IComparable<GatewayPushAuthorizationInitParams>, global::System.IComparable, global::System.Collections.IStructuralComparable
{
    /// <summary>
    /// The internal constructor stops code outside this assembly from adding new cases that Tag and
    /// the comparison methods would not recognise.
    /// </summary>
    internal GatewayPushAuthorizationInitParams() {
    }
    /// <summary>
    /// The Dropbox case carries no data, so one shared instance is created when the type
    /// initialises.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly GatewayPushAuthorizationInitParams _unique_DropboxInit = new _DropboxInit();

    /// <summary>
    /// Each read returns the same reference. Equals would still treat two separate _DropboxInit
    /// objects as equal, because that case has no fields to compare.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static GatewayPushAuthorizationInitParams DropboxInit
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        get
        {
            return _unique_DropboxInit;
        }
    }


    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDropboxInit => this is _DropboxInit;
    /// <summary>
    /// The site URL is stored as given, with no check. A null URL is allowed: Equals treats two
    /// null URLs as equal, and GetHashCode hashes null as 0.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    public static GatewayPushAuthorizationInitParams NewSharePointInit(string _siteUrl)
    {
        return new SharePointInit(_siteUrl);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSharePointInit => this is SharePointInit;
    /// <summary>
    /// This is a separate case from SharePointInit even when the URL is the same.
    /// NewSharePointInit("x") and NewSharePointListInit("x") are never equal, because their tags
    /// are 1 and 2.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
    public static GatewayPushAuthorizationInitParams NewSharePointListInit(string _siteUrl)
    {
        return new SharePointListInit(_siteUrl);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSharePointListInit => this is SharePointListInit;
    /// <summary>
    /// Maps the runtime type to a case number: 2 for a list, 1 for a site, and 0 for any other
    /// type, which here can only be Dropbox. CompareTo and Equals compute the same numbers inline,
    /// so their ordering matches this property.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
        get
        {

            return (this is SharePointListInit) ? 2
                : (this is SharePointInit) ? 1
                : 0;
        }
    }

    /// <summary>
    /// Called by the DebuggerDisplay attributes on the base type and on each case. It formats the
    /// value with the "%+0.8A" F# structured format.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal object __DebugDisplay()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<GatewayPushAuthorizationInitParams, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Formats with F# "%+A" structured printing, which renders the case name and any site URL.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<GatewayPushAuthorizationInitParams, string>, global::Microsoft.FSharp.Core.Unit, string, string, GatewayPushAuthorizationInitParams>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Sorts by case number first, then by ordinal URL order within the same case. For example,
    /// Dropbox against SharePointListInit gives 0 - 2 = -2. Two SharePointInit values with URLs "a"
    /// and "b" give a negative result from string.CompareOrdinal. A null argument sorts before any
    /// instance, so the method returns 1.
    /// </summary>
    public int CompareTo(GatewayPushAuthorizationInitParams obj)
    {
        if (this is not null)
        {
            if (obj is not null)
            {
                // Both tags are recomputed from the runtime types here, so only matching cases
                // reach the casts below.
                int num = ((!(this is SharePointListInit)) ? ((this is SharePointInit) ? 1 : 0) : 2);
                int num2 = ((!(obj is SharePointListInit)) ? ((obj is SharePointInit) ? 1 : 0) : 2);
                if (num == num2)
                {
                    GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
                    if (!(gatewayPushAuthorizationInitParams is SharePointInit))
                    {
                        if (gatewayPushAuthorizationInitParams is SharePointListInit)
                        {
                            SharePointListInit sharePointListInit = (SharePointListInit)(object)this;
                            SharePointListInit sharePointListInit2 = (SharePointListInit)(object)obj;
                            return string.CompareOrdinal(sharePointListInit._siteUrl, sharePointListInit2._siteUrl);
                        }
                        // Only Dropbox reaches this line with equal tags. It has no fields, so two
                        // Dropbox values always compare as 0.
                        return 0;
                    }
                    SharePointInit sharePointInit = (SharePointInit)(object)this;
                    SharePointInit sharePointInit2 = (SharePointInit)(object)obj;
                    return string.CompareOrdinal(sharePointInit._siteUrl, sharePointInit2._siteUrl);
                }
                // Tags range from 0 to 2, so this difference is between -2 and 2 and cannot
                // overflow.
                return num - num2;
            }
            return 1;
        }
        if (obj is not null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Casts before delegating. A null argument is passed on and sorts first, but any object that
    /// is not a GatewayPushAuthorizationInitParams throws InvalidCastException rather than
    /// returning a value.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((GatewayPushAuthorizationInitParams)obj);
    }

    /// <summary>
    /// Follows the same case-then-ordinal-URL ordering as
    /// CompareTo(GatewayPushAuthorizationInitParams). Like the object overload, it throws
    /// InvalidCastException for an argument of a different type.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
        GatewayPushAuthorizationInitParams other = (GatewayPushAuthorizationInitParams)obj;
        if (this is not null)
        {
            if ((GatewayPushAuthorizationInitParams)obj is not null)
            {
                int num = ((!(this is SharePointListInit)) ? ((this is SharePointInit) ? 1 : 0) : 2);
                int num2 = ((!(other is SharePointListInit)) ? ((other is SharePointInit) ? 1 : 0) : 2);
                if (num == num2)
                {
                    GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
                    if (!(gatewayPushAuthorizationInitParams is SharePointInit))
                    {
                        if (gatewayPushAuthorizationInitParams is SharePointListInit)
                        {
                            SharePointListInit sharePointListInit7 = (SharePointListInit)(object)this;
                            SharePointListInit sharePointListInit8 = (SharePointListInit)(object)other;
                            return string.CompareOrdinal(sharePointListInit7._siteUrl, sharePointListInit8._siteUrl);
                        }
                        return 0;
                    }
                    SharePointInit sharePointInit7 = (SharePointInit)(object)this;
                    SharePointInit sharePointInit8 = (SharePointInit)(object)other;
                    return string.CompareOrdinal(sharePointInit7._siteUrl, sharePointInit8._siteUrl);
                }
                return num - num2;
            }
            return 1;
        }
        if ((GatewayPushAuthorizationInitParams)obj is not null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Mixes the case number into the URL hash. For SharePointInit, num = 1 gives 64 + 0, so the
    /// result is -1640531527 + urlHash + 64. For SharePointListInit, num = 2 gives 128 + 0. This
    /// keeps a site and a list with the same URL apart in most cases.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        if (this is not null)
        {
            int num = 0;
            GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
            if (!(gatewayPushAuthorizationInitParams is SharePointInit))
            {
                if (gatewayPushAuthorizationInitParams is SharePointListInit)
                {
                    SharePointListInit sharePointListInit = (SharePointListInit)(object)this;
                    num = 2;
                    return -1640531527 + ((sharePointListInit._siteUrl?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                }
                // Only Dropbox gets here, and both tests are false, so the hash is 0 for every
                // Dropbox value.
                return (!(this is SharePointListInit)) ? ((this is SharePointInit) ? 1 : 0) : 2;
            }
            SharePointInit sharePointInit = (SharePointInit)(object)this;
            num = 1;
            return -1640531527 + ((sharePointInit._siteUrl?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
        return 0;
    }

    /// <summary>
    /// Sealed so that no case can override it. Routing through the structural overload keeps the
    /// hash consistent with Equals.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return ((global::System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Gives the same result as Equals(GatewayPushAuthorizationInitParams): tags must match, then
    /// the URLs must be ordinally equal.
    /// </summary>
    public bool Equals(GatewayPushAuthorizationInitParams obj, global::System.Collections.IEqualityComparer comp)
    {
        if (this is not null)
        {
            if (obj is not null)
            {
                int num = ((!(this is SharePointListInit)) ? ((this is SharePointInit) ? 1 : 0) : 2);
                int num2 = ((!(obj is SharePointListInit)) ? ((obj is SharePointInit) ? 1 : 0) : 2);
                if (num == num2)
                {
                    GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
                    if (!(gatewayPushAuthorizationInitParams is SharePointInit))
                    {
                        if (gatewayPushAuthorizationInitParams is SharePointListInit)
                        {
                            SharePointListInit sharePointListInit = (SharePointListInit)(object)this;
                            SharePointListInit sharePointListInit2 = (SharePointListInit)(object)obj;
                            return string.Equals(sharePointListInit._siteUrl, sharePointListInit2._siteUrl);
                        }
                        return true;
                    }
                    SharePointInit sharePointInit = (SharePointInit)(object)this;
                    SharePointInit sharePointInit2 = (SharePointInit)(object)obj;
                    return string.Equals(sharePointInit._siteUrl, sharePointInit2._siteUrl);
                }
                return false;
            }
            return false;
        }
        return obj is null;
    }

    /// <summary>
    /// Any argument that is not this union type, including null, returns false here instead of
    /// throwing.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
        if (obj is GatewayPushAuthorizationInitParams other)
        {
            return gatewayPushAuthorizationInitParams.Equals(other, comp);
        }
        return false;
    }

    /// <summary>
    /// A tag mismatch returns false before any cast, so the casts below are only reached for
    /// matching cases. string.Equals is ordinal and case-sensitive, so URLs that differ only in
    /// letter case are unequal.
    /// </summary>
    public bool Equals(GatewayPushAuthorizationInitParams obj)
    {
        if (this is not null)
        {
            if (obj is not null)
            {
                int num = ((!(this is SharePointListInit)) ? ((this is SharePointInit) ? 1 : 0) : 2);
                int num2 = ((!(obj is SharePointListInit)) ? ((obj is SharePointInit) ? 1 : 0) : 2);
                if (num == num2)
                {
                    GatewayPushAuthorizationInitParams gatewayPushAuthorizationInitParams = this;
                    if (!(gatewayPushAuthorizationInitParams is SharePointInit))
                    {
                        if (gatewayPushAuthorizationInitParams is SharePointListInit)
                        {
                            SharePointListInit sharePointListInit = (SharePointListInit)(object)this;
                            SharePointListInit sharePointListInit2 = (SharePointListInit)(object)obj;
                            return string.Equals(sharePointListInit._siteUrl, sharePointListInit2._siteUrl);
                        }
                        return true;
                    }
                    SharePointInit sharePointInit = (SharePointInit)(object)this;
                    SharePointInit sharePointInit2 = (SharePointInit)(object)obj;
                    return string.Equals(sharePointInit._siteUrl, sharePointInit2._siteUrl);
                }
                return false;
            }
            return false;
        }
        return obj is null;
    }

    /// <summary>
    /// Non-union arguments and null return false. This differs from CompareTo(object), which throws
    /// on a foreign type.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        if (obj is GatewayPushAuthorizationInitParams other)
        {
            return Equals(other);
        }
        return false;
    }

    /// <summary>
    /// The case with tag 2. Its only state is the site URL, which is readonly and set once by the
    /// constructor.
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(SharePointListInitDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class SharePointListInit : GatewayPushAuthorizationInitParams
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _siteUrl;

        /// <summary>
        /// Only NewSharePointListInit calls this from the shown code. The value is stored without a
        /// check.
        /// </summary>
        internal SharePointListInit(string _siteUrl)
        {
            this._siteUrl = _siteUrl;
        }

        /// <summary>
        /// The mapping attribute marks this property as field 0 of case 2.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        public string siteUrl => _siteUrl;
    }

    /// <summary>
    /// The case with tag 1. It has the same shape as SharePointListInit, but it is a distinct type,
    /// so values of the two cases never compare equal.
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(SharePointInitDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class SharePointInit : GatewayPushAuthorizationInitParams
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _siteUrl;

        internal SharePointInit(string _siteUrl)
        {
            this._siteUrl = _siteUrl;
        }

        /// <summary>
        /// The mapping attribute marks this property as field 0 of case 1.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        public string siteUrl => _siteUrl;
    }

    /// <summary>
    /// The internal type behind the Dropbox case. It is reached through the shared
    /// _unique_DropboxInit instance, and IsDropboxInit tests for it.
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(DropboxInitDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal class _DropboxInit : GatewayPushAuthorizationInitParams
    {
        internal _DropboxInit()
        {
        }
    }

    /// <summary>
    /// The debugger proxy for SharePointInit. It shows the siteUrl property in place of the hidden
    /// _siteUrl field.
    /// </summary>
    internal class SharePointInitDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal GatewayPushAuthorizationInitParams.SharePointInit _obj;

        public SharePointInitDebugView(GatewayPushAuthorizationInitParams.SharePointInit obj)
        {
            _obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        public string siteUrl => _obj._siteUrl;
    }

    /// <summary>
    /// The debugger proxy for SharePointListInit. It exposes only the site URL.
    /// </summary>
    internal class SharePointListInitDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal GatewayPushAuthorizationInitParams.SharePointListInit _obj;

        public SharePointListInitDebugView(GatewayPushAuthorizationInitParams.SharePointListInit obj)
        {
            _obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        public string siteUrl => _obj._siteUrl;
    }

    /// <summary>
    /// The debugger proxy for the Dropbox case. It has no public members, because the case carries
    /// no data.
    /// </summary>
    internal class DropboxInitDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal GatewayPushAuthorizationInitParams._DropboxInit _obj;

        public DropboxInitDebugView(GatewayPushAuthorizationInitParams._DropboxInit obj)
        {
            _obj = obj;
        }
    }
}
}
